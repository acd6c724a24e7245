using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// Parent of enemies that come back. On Start it keeps a hidden copy of each child Enemy as it
	/// stands in the scene; Respawn puts a fresh copy back, after respawnDelay, for every enemy
	/// that has died.
	/// </summary>
	public class RespawnableGoombas : MonoBehaviour
	{
		[SerializeField] private float respawnDelay = 1f;

		private List<GameObject> templates = new List<GameObject>();
		private List<Enemy> enemies = new List<Enemy>();

		private void Start()
		{
			foreach (Enemy enemy in GetComponentsInChildren<Enemy>())
			{
				GameObject template = Instantiate(enemy.gameObject, transform);
				template.SetActive(false);
				templates.Add(template);
				enemies.Add(enemy);
			}
		}

		public void Respawn()
		{
			StartCoroutine(DoRespawn());
		}

		private IEnumerator DoRespawn()
		{
			yield return new WaitForSeconds(respawnDelay);

			for (int i = 0; i < enemies.Count; i++)
			{
				// A dead enemy is disabled at once and destroyed when its death animation ends.
				if (enemies[i] == null || !enemies[i].enabled)
				{
					GameObject goomba = Instantiate(templates[i], transform);
					goomba.SetActive(true);
					enemies[i] = goomba.GetComponent<Enemy>();
				}
			}
		}
	}
}
