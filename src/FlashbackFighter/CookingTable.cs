/*
 * Runs the granny's pie-making loop: while the component is enabled and the game is unpaused,
 * Update starts a new MakePie whenever none is running. Each MakePie ends by throwing a pie.
 * cookingSpeed sets the length of each cycle, and tutorialProgress fixes the throw height during
 * the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
	public class CookingTable : MonoBehaviour
	{
		[HideInInspector] public int tutorialProgress; // 0 - high toss, 1 - low toss, 2+ - free toss
		[SerializeField] private CookingGranny granny;
		[SerializeField] private CookingThrownPie thrownPie;
		[SerializeField] private Animation pieTinsAnim;
		[SerializeField] private Animator mixerAnim;
		[SerializeField] private Animator berryBowlAnim;

		private bool makingPie;
		public float cookingSpeed = 2.5f;

		private void Update()
		{
			if(InGameOptions.Paused){ return; }

			if(!makingPie)
			{
				// Disabling the component stops Update from starting new cycles but lets a running
				// MakePie finish and throw; EndCooking stops it outright.
				StartCoroutine(MakePie(cookingSpeed));
			}
		}

		public void EndCooking()
		{
			StopAllCoroutines();
			enabled = false;
			berryBowlAnim.SetBool("activated", false);
			mixerAnim.SetBool("activated", false);
			granny.MoveTo(pieTinsAnim.transform.position.x + 1);
			granny.anim.speed = 1;
			granny.anim.SetTrigger("idle");
		}

		/// <summary>
		/// The six waits add up to 0.2 + 0.1 + 0.2 + 0.15 + 0.2 + 0.15 = 1.0 of makeTime, so a
		/// cycle lasts makeTime seconds. The animator speed 3 / makeTime scales with it, for
		/// example 3 / 2.5 = 1.2.
		/// </summary>
		private IEnumerator MakePie(float makeTime)
		{
			makingPie = true;

			// Many short timers. For structure and syncing with animations.

			granny.anim.speed = 3 / makeTime;
			granny.MoveTo(pieTinsAnim.transform.position.x - 1.15f);
			granny.anim.SetTrigger("grabtin");

			yield return new WaitForSeconds(makeTime * 0.2f);
			pieTinsAnim.Play();
			yield return new WaitForSeconds(makeTime * 0.1f);

			granny.MoveTo(mixerAnim.transform.position.x - 0.5f);
			granny.anim.SetTrigger("mixdough");
			mixerAnim.SetBool("activated", true);
			yield return new WaitForSeconds(makeTime * 0.2f);
			yield return new WaitForSeconds(makeTime * 0.15f);
			
			granny.MoveTo(berryBowlAnim.transform.position.x - 0.5f);
			granny.anim.SetTrigger("addberries");
			AudioController.Instance.PlaySound("Kitchen_Strawberries");
			berryBowlAnim.SetBool("activated", true);
			yield return new WaitForSeconds(makeTime * 0.2f);
			berryBowlAnim.SetBool("activated", false);
			yield return new WaitForSeconds(makeTime * 0.15f);

			bool highThrow = Random.Range(0, 2) == 0;
			if(tutorialProgress == 0){ highThrow = true; }
			else if(tutorialProgress == 1){ highThrow = false; }

			thrownPie.Throw(highThrow);
			makingPie = false;
		}
	}
}
