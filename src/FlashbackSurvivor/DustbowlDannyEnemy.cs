/*
 * An enemy that never moves on its own turn and cannot be pushed; it records its death in a shared
 * static flag and plays scripted speech lines through a child DialogueSpeaker, each coroutine
 * yielding until the speaker stops talking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class DustbowlDannyEnemy : EnemyUnit
	{
		/// <summary>
		/// Static, so all instances share it; OnDeath sets it and the start of this enemy's next
		/// move order clears it.
		/// </summary>
		public static bool wasDead = false;

		/// <summary>
		/// Makes the exposed dialogue play at most once per instance.
		/// </summary>
		bool hasBeenAttackedExposed = false;

		protected override void OnDeath()
		{
			base.OnDeath();
			wasDead = true;
		}

		/// <summary>
		/// Skips all movement: the turn ends at once through CompleteOrders.
		/// </summary>
		protected override void InitiateMoveOrder()
		{
			wasDead = false;
			CompleteOrders();
		}

		public override bool CanBePushed()
		{
			return false;
		}

		public void DoSwitchAnimation()
		{
			anim.GetComponent<Animator>().SetTrigger("switch");
		}

		public IEnumerator SayExposedDialogueLines()
		{
			if (!hasBeenAttackedExposed)
			{
				hasBeenAttackedExposed = true;
				DialogueSpeaker speaker = GetComponentInChildren<DialogueSpeaker>();
				speaker.SpeakMessage("[c:R][t:0.02]Switch![w:0.3]");
				yield return new WaitUntil(delegate { return !speaker.isSpeaking; });

				yield return new WaitForSeconds(1);

				speaker.SpeakMessage("[e:Sad]S-[w:0.3] switch!");
				yield return new WaitUntil(delegate { return !speaker.isSpeaking; });

				yield return new WaitForSeconds(1);

				speaker.SpeakMessage("[e:Sad][t:0.1]...[w:0.5][t:0]Oh no.");
				yield return new WaitUntil(delegate { return !speaker.isSpeaking; });

				yield return new WaitForSeconds(0.25f);
			}
		}

		public IEnumerator SaySwitchingDialogueLine()
		{
			DialogueSpeaker speaker = GetComponentInChildren<DialogueSpeaker>();
			string message = string.Empty;

			// The integer overload of Random.Range excludes its upper bound, so this yields 0, 1
			// or 2.
			switch (Random.Range(0, 3))
			{
				case 0:
					message += Localization.LocalizeText("Huhuh.[w:0.4]");
					break;
				case 1:
					message += Localization.LocalizeText("Oh yeah?[w:0.3]");
					break;
				case 2:
					message += Localization.LocalizeText("Try'n'a get rid of me?[w:0.3]");
					break;
				case 3:
					message += Localization.LocalizeText("Try this![w:0.3]");
					break;
				default:
					break;
			}
			// The message is two separately rolled, separately localized halves joined by a space,
			// e.g. "Oh yeah? Not so fast."
			message += " ";
			switch (Random.Range(0, 3))
			{
				case 0:
					message += Localization.LocalizeText("Not so fast.");
					break;
				case 1:
					message += Localization.LocalizeText("[c:R][t:0.02]Switch![w:0.3]");
					break;
				case 2:
					message += Localization.LocalizeText("[c:R]Gun[w:0.3]bot!");
					break;
				case 3:
				default:
					break;
			}
			speaker.SpeakMessage(message);
			yield return new WaitUntil(delegate { return !speaker.isSpeaking; });
		}
	}
}
