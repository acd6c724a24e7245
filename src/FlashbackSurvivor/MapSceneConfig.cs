/*
 * Holds inspector-set options for a map scene: enable and save/load switches, a node id, and lists
 * of flags and upgrades to add.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class MapSceneConfig : MonoBehaviour
	{
		public bool configEnabled;

		[Header("Scene Config")]
		public bool saveLoadEnabled;
		public int nodeId;
		public List<string> addFlags = new List<string>();
		public List<UpgradeData> addUpgrades = new List<UpgradeData>();

		private void Awake()
		{
		}
	}
}
