/*
 * An asset describing one battle encounter: its id, intro text and dialogue id, and the enemies to
 * spawn with their positions and sort adjustments. It also holds the gold and experience rewards,
 * background, music, an optional special script id and a Twitch message switch. DEFAULT_BACKGROUND
 * names a fallback background id.
 */
using UnityEngine;
using System.Collections.Generic;
using FlashbackFighter;

namespace FlashbackSorceress {
	[CreateAssetMenu(fileName = "SorceressMoveData", menuName = "FlashbackSorceress/EncounterData", order = 1)]
	public class EncounterData : ScriptableObject {
		public const string DEFAULT_BACKGROUND = "Grassland";

		public string encounterId;

		[HeaderAttribute("Text / Dialogue")]
		[TextArea]
		public string introText;
		public string dialogueId;

		[HeaderAttribute("Enemies")]
		public List<EnemySpawn> enemyUnits;
		/// <summary>
		/// Serializable so spawn lists can be edited in the inspector; DragonBossBattleUnit also
		/// uses this type for its adds.
		/// </summary>
		[System.Serializable]
		public class EnemySpawn {
			public GameObject prefab;
			public Vector2 localPosition;
			public bool dialogueSpeaker;
			public int sortOrderAdjust;
		}
		[HeaderAttribute("Rewards")]
		public int goldReward;
		public int expReward;

		[HeaderAttribute("Background")]
		public string backgroundId;
		
		[HeaderAttribute("Music / Sound")]
		public string bgmId;

		[HeaderAttribute("Special Battle")]
		public string specialBattleScriptId;
		public bool showTwitchMessages = true;
	}
}
