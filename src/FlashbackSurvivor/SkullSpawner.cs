/*
 * Manages a one-use skull that appears while turns are reversing and the skull is not usable: it
 * spawns a SkullUnit into the player team and spins the light rays faster as the cursor gets
 * close. If those conditions end before the skull has become a unit, it removes the skull again.
 * Selecting the spawner starts placing the skull.
 */
using _ProjectKoreo.MusicDataStructures;
using _ProjectKoreo.Scripts;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

namespace FlashbackSurvivor
{
	public class SkullSpawner : InteractableObject
	{
		[SerializeField]
		private SkullUnit skullPrefab;
		[SerializeField]
		private GameObject glitchedSkull;
		[SerializeField]
		private GameObject lightRays;

		SkullUnit currentSkull;

		private void Update()
		{
			if (InGameOptions.Paused)
				return;

			if (TurnTracker.instance.Reversing && !TurnTracker.instance.CanUseSkull())
			{
				if(currentSkull == null)
				{
					SpawnSkull();
				}

				float distToCursor = Vector2.Distance(Cursor.instance.transform.position, transform.position);
				// The distance is clamped to 0–24, so the speed runs from 72 at the spawner down
				// to 0 at 24 or more units; a distance of 4 gives 60.
				float closenessClamped = Mathf.Clamp(distToCursor, 0, 24f);
				
				lightRays.GetComponent<AutoRotate>().rotateSpeed = (24 - closenessClamped) * 3;
			}
			else if(currentSkull != null && !currentSkull.IsUnit)
			{
				DestroySkull();
			}

			glitchedSkull.SetActive(currentSkull == null && !TurnTracker.instance.SkullAlreadyUsed(true));
			lightRays.SetActive(currentSkull != null && !currentSkull.IsUnit && !currentSkull.IsPlacing);
		}

		private void SpawnSkull()
		{
			var newSkull = Instantiate(skullPrefab);
			newSkull.name = "Skull";
			newSkull.transform.SetParent(UnitManager.instance.transform);
			newSkull.transform.position = transform.position;
			currentSkull = newSkull.GetComponent<SkullUnit>();

			UnitManager.instance.team.Add(currentSkull);
		}

		private void DestroySkull()
		{
			// Removed from the team list before destruction so no stale entry is left behind.
			UnitManager.instance.team.Remove(currentSkull);
			Destroy(currentSkull.gameObject);
			currentSkull = null;
		}

		public override void OnCursorSelectStart()
		{
			if (currentSkull != null)
			{ 
				currentSkull.Activate();
			}
		}

		public override int GetPriority()
		{
			// Returns 10, above the -10 a skull reports before it is placed.
			return 10;
		}

		public override CursorType GetInteractionType()
		{
			if (currentSkull != null)
				return CursorType.Action;
			return base.GetInteractionType();
		}
	}
}
