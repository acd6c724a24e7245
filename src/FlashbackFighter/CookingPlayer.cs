/*
 * Catches the thrown pie each frame while it is catchable and not already held: jumping catches a
 * high throw and crouching catches a low one. A catch hides the flying pie, shows the held one and
 * sets holdingPie for the oven to clear.
 */
using UnityEngine;

namespace FlashbackFighter
{
	public class CookingPlayer : MonoBehaviour
	{
		[HideInInspector] public bool holdingPie;
		[SerializeField] private SpriteRenderer heldPie;
		[SerializeField] private CookingThrownPie thrownPie;
		[SerializeField] private SpriteRenderer leftHand;
		[SerializeField] private SpriteRenderer rightHand;

		private void Start()
		{
			GetComponent<PlayerFighterController>().StrikeInput += OnPlayerStrike;
		}

		private void Update()
		{
			if(InGameOptions.Paused){ return; }

			if(thrownPie.catchable && !holdingPie)
			{
				if( (GetComponent<PlayerFighterController>().Jumping && thrownPie.throwType == FighterController.StrikeType.FastHigh) ||
					(GetComponent<PlayerFighterController>().Crouching && thrownPie.throwType == FighterController.StrikeType.FastLow))
				{
					thrownPie.Catch();
					SetPieShown(true);
					holdingPie = true;

					string sound = "Pie_Catch_" + (thrownPie.throwType == FighterController.StrikeType.FastHigh ? "High" : "Low");
					AudioController.Instance.PlaySound(sound);
				}
			}
		}

		private void OnThrowJacketKeyframe()
		{
			// Puts the right hand behind and the left hand in front by sorting order, swapping
			// their layering for the jacket throw.
			rightHand.sortingOrder = 14;
			leftHand.sortingOrder = 22;
		}

		private void OnPlayerStrike(FighterController.StrikeType type)
		{
		
		}

		public void SetPieShown(bool shown)
		{
			heldPie.enabled = shown;
		}
	}
}
