/*
 * Battle manager for the code screen. It uses that screen's camera, moves the player to the
 * secondary position on Start, spawns no background, and fights with the first player unit alone.
 */
using UnityEngine;
using FlashbackSorceress;
using System.Collections.Generic;

namespace FlashbackFPP
{
	public class FPPBattleManager : BattleManager 
	{
		protected override CameraController CamController{get{return FPPCodeCameraController.instance;}}

		void Start()
		{
			playerPos.GoToSecondaryPosition(true);
		}

		protected override void SpawnBackground(EncounterData data)
		{
			
		}

		protected override List<UnitInfo> GetPartyMembers()
		{
            UnitInfo partyMember = PlayerUnits[0].info;
			List<UnitInfo> party = new List<UnitInfo>();
			party.Add(partyMember);
			return party;
		}
	}
}
