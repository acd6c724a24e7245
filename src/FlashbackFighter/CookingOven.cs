/*
 * Turns the player's strike input into pushing a held pie into one of several oven doors. When the
 * strike type matches an open door's position, that door closes, the pie bakes for cookTime, then
 * the door reopens and a served pie is credited to the scoreboard. A strike at a closed door drops
 * the pie and counts it as waste. The player's holdingPie flag is the shared state: CookingPlayer
 * sets it on a catch and this class clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
	public class CookingOven : MonoBehaviour
	{
		[SerializeField] private GameObject cookedPiePrefab;
		[SerializeField] private CookingPlayer player;
		[SerializeField] private List<PieDoor> pieDoors;

		/// <summary>
		/// Seconds a door stays closed while baking; the sequencer raises it to 4 in the fastest
		/// phase, so doors stay shut longer and more strikes land on closed doors.
		/// </summary>
		public float cookTime = 1.5f;

		private void Start()
		{
			player.GetComponent<PlayerFighterController>().StrikeInput += OnPlayerStrike;
		}

		public void ShutDown()
		{
			AudioController.Instance.PlaySound("PotionMachine_Off");
			GetComponentInChildren<Animator>().SetTrigger("ShutDown");
			GetComponent<AudioSource>().Stop();
		}

		private void OnPlayerStrike(FighterController.StrikeType type)
		{
			if(player.holdingPie)
			{
				player.SetPieShown(false);
				player.holdingPie = false;
				AudioController.Instance.PlaySound("Kitchen_PieIn");

				PieDoor openDoor = pieDoors.Find(x => x.position == type);
				if(!openDoor.closed)
				{
					openDoor.SetClosed(true);
					StartCoroutine(OutputPie(openDoor));
				}
				else
				{
					openDoor.pieAnim.Play("pie_fall");
					AudioController.Instance.PlaySound("Pie_Fall");
					CookingScoreboard.instance.IncrementWaste();
				}
			}
		}

		private IEnumerator OutputPie(PieDoor door)
		{
			yield return new WaitForSeconds(cookTime);
			GameObject pie = Instantiate(cookedPiePrefab);
			Destroy(pie, 2f);

			door.SetClosed(false);
			AudioController.Instance.PlaySound("PieMachine_Baked");

			yield return new WaitForSeconds(1f);
			CookingScoreboard.instance.IncrementPies();
		}

		[System.Serializable]
		private class PieDoor
		{
			public bool closed;
			public FighterController.StrikeType position;
			public Animation doorAnim;
			public Animation pieAnim;

			public void SetClosed(bool closed)
			{
				this.closed = closed;
				if(closed)
				{
					pieAnim.Stop();
					pieAnim.Play();
					CustomCoroutine.WaitThenExecute(0.5f, CloseDoor);
				}
				else
				{
					doorAnim.Play("ovendoor_open");
					AudioController.Instance.PlaySound("PieMachine_DoorOpen");
				}
			}

			private void CloseDoor()
			{
				doorAnim.Play("ovendoor_close");
				AudioController.Instance.PlaySound("PieMachine_DoorClose");
			}
		}
	}
}
