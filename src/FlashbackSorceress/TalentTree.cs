/*
 * Maps character levels to a pair of talent choices, falling back to a default pair for levels
 * with no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	[CreateAssetMenu(fileName = "TalentTreeData", menuName = "FlashbackSorceress/TalentTreeData", order = 1)]
	public class TalentTree : ScriptableObject
	{
		[Serializable]
		public class TalentLevel
		{
			public int level;
			public Talent choice1;
			public Talent choice2;
		}

		[Header("Default")]
		public TalentLevel defaultLevel;

		public List<TalentLevel> levels = new List<TalentLevel>();

		public TalentLevel GetTalentsForLevel(int level)
		{
			// Find returns the first matching entry, so duplicate levels resolve to the earlier
			// one.
			var talentLevel = levels.Find(x => x.level == level);
			if (talentLevel != null)
			{
				return talentLevel;
			}

			return defaultLevel;
		}
	}
}
