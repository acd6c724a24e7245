/*
 * Serializable entity id; BattleCodeSlot checks it against "Friendly".
 */
using UnityEngine;
using System;

namespace FlashbackFPP
{
	[Serializable]
	public class CodeEntity
	{
		public string id;
	}
}
