/*
 * Spawns each listed prefab in order, waiting that entry's waitTime after the previous spawn, and
 * destroys each copy autoDestructTime seconds after it appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackPlatformer
{
	public class ObstacleSpawner : MonoBehaviour
	{
		public List<SpawnEntry> spawnEntries = new List<SpawnEntry>();
		
		void Start()
		{
			StartCoroutine(DoSpawnAllEntries());
		}
		
		IEnumerator DoSpawnAllEntries()
		{
			foreach (SpawnEntry entry in spawnEntries)
			{
				yield return new WaitForSeconds(entry.waitTime);
				
				var newObject = Instantiate(entry.spawnedObject);
				Destroy(newObject, entry.autoDestructTime);
			}
		}
		
		[System.Serializable]
		public class SpawnEntry
		{
			public GameObject spawnedObject;
			public float waitTime;
			public float autoDestructTime;
		}
	}
}
