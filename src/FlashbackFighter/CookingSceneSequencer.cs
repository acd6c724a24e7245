/*
 * Scripts the cooking scene as a chain of coroutines: an intro, a tutorial on high catches,
 * pushing pies in and low catches, a timed run whose pace depends on the waste ratio, and a
 * closing confrontation. Most steps start a line of dialogue and then poll isSpeaking each frame
 * before going on. Progress is gated on the player's holdingPie flag and the scoreboard's
 * TotalThrown. Pressing Confirm in the ending makes WaitForPlayerHit cut off the running dialogue
 * and start the post-hit sequence, which ends in a scene load.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackFighter
{
	public class CookingSceneSequencer : MonoBehaviour
	{
		[SerializeField] private CookingTable table;
		[SerializeField] private CookingOven oven;
		[SerializeField] private PlayerFighterController player;
		[SerializeField] private CookingGrannyDialogue granny;
		[SerializeField] private ScreenEffects screenEffects;
		[SerializeField] private AIRefereeFinal irving;
		[Header("Debug")]
		public bool skipPieMaking;

		private void Start()
		{
			// The table and player stay off until the intro dialogue ends, so no pie is thrown and
			// the player cannot act during it.
			table.enabled = false;
			player.enabled = false;
			StartCoroutine(CookingSequence());
		}

		private IEnumerator CookingSequence()
		{
			yield return new WaitForSeconds(1.5f);
			AudioController.Instance.SetLoopVolume(0.5f);

			DialogueHandler.instance.RunEventById("FlashbackFighterCookingIntro", new System.Collections.Generic.List<DialogueSpeaker>{
				player.GetComponent<DialogueSpeaker>(), granny});
			// Polling interactionOccurring each frame holds the sequence until the intro dialogue
			// event is over.
			while(DialogueHandler.instance.interactionOccurring){ yield return new WaitForEndOfFrame(); }

			player.SetMovementLocked(true, true);
			player.enabled = true;
			CookingPlayer cookingPlayer = player.GetComponent<CookingPlayer>();

			yield return new WaitForSeconds(0.5f);
			granny.SpeakMessage("[t:0.09]You still remember how to bake my pies [w:0.3]right?");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }
			yield return new WaitForSeconds(0.5f);
			granny.StartTutorialDialogue();
			granny.SpeakMessage("[t:0.09]When I toss one,[w:0.4] jump up and catch it.");

			yield return new WaitForSeconds(2.5f);
			// A slow first cycle of 3.5 seconds for the first tutorial throw; tutorialProgress is
			// still 0, so it is a high toss.
			table.cookingSpeed = 3.5f;
			table.enabled = true;

			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }

			// Repeats the catch hint each time 10 more seconds pass without a caught pie; the
			// timer restarts after each reminder.
			float reminderTimer = 0;
			while(!cookingPlayer.holdingPie)
			{
				reminderTimer += Time.deltaTime;
				if(reminderTimer > 10)
				{
					reminderTimer = 0;
					granny.SpeakMessage("[t:0.09]Bryce?[w:0.4] Jump up and catch it!");
				}
				yield return new WaitForEndOfFrame();
			}

			granny.Interrupt();
			yield return new WaitForSeconds(0.5f);
			// Stops new throws while the push-into-oven tip plays; a cycle already under way still
			// finishes and throws.
			table.enabled = false;
			granny.SpeakMessage("[t:0.09]Now,[w:0.4] push it in one of those pie-holes.");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }
			yield return new WaitForSeconds(0.5f);
			granny.SpeakMessage("[t:0.09]And don't go pushing pies at closed doors!");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }
			AudioController.Instance.SetLoopVolume(1f);

			// Waits for the oven to clear holdingPie, which happens on any strike while holding,
			// whether the pie goes in or falls at a closed door.
			while(cookingPlayer.holdingPie)
			{
				yield return new WaitForEndOfFrame();
			}

			table.enabled = true;
			yield return new WaitForSeconds(2.5f);

			AudioController.Instance.SetLoopVolume(0.5f);
			// Moves the table to tutorialProgress 1, so every throw from here is low until it is
			// raised again.
			table.tutorialProgress++;
			granny.SpeakMessage("[t:0.09]Sometimes my little arms give out and I toss 'em low.");

			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }
			while(!cookingPlayer.holdingPie)
			{
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(1f);
			granny.SpeakMessage("[t:0.09]Just like old times[w:0.3] right?");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }
			// tutorialProgress 2 lets MakePie choose high or low at random.
			table.tutorialProgress++;
			yield return new WaitForSeconds(0.5f);



			table.cookingSpeed = 2.75f;
			granny.SpeakMessage("Let's pick up our feet.");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }

			AudioController.Instance.SetLoopVolume(1f);

			// Counts throws from this point, so tutorial pies do not count toward the thresholds;
			// WasteRatio still covers the whole scene and is read only once TotalThrown is at
			// least 5.
			int startTotal = CookingScoreboard.instance.TotalThrown;
			while(CookingScoreboard.instance.TotalThrown - startTotal < 5)
			{
				yield return new WaitForEndOfFrame();
			}

			Debug.Log("ratio: " + CookingScoreboard.instance.WasteRatio);
			// The ratio includes tutorial pies: for example, 7 thrown in all with 2 wasted gives 2
			// / 7 ≈ 0.29, which is under 0.5. That raises the pace to 2.25 seconds a pie and
			// extends the run to 15 throws since startTotal; otherwise it stops at 10.
			if(CookingScoreboard.instance.WasteRatio < 0.5f)
			{
				table.cookingSpeed = 2.25f;
				granny.SpeakMessage("[t:0.07]Lots of hungry customers! [w:0.4]Faster![w:0.2]");
				while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }

				while(CookingScoreboard.instance.TotalThrown - startTotal < 15)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			else
			{
				while(CookingScoreboard.instance.TotalThrown - startTotal < 10)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			Debug.Log("ratio: " + CookingScoreboard.instance.WasteRatio);
			// Second check: under 0.5 waste sets a 1.55 second cycle with a 4 second bake and runs
			// to 35 throws since startTotal; otherwise the run ends at 20, which after the faster
			// branch above is 5 more throws.
			if(CookingScoreboard.instance.WasteRatio < 0.5f)
			{
				oven.cookTime = 4;
				table.cookingSpeed = 1.55f;
				granny.SpeakMessage("[t:0.06]Oh, I'm just getting started. [w:0.5]Faster![w:0.3]");
				while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }

				while(CookingScoreboard.instance.TotalThrown - startTotal < 35)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			else
			{
				while(CookingScoreboard.instance.TotalThrown - startTotal < 20)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			// Stops the table's running cycle at once and parks the granny beside the pie tins.
			table.EndCooking();

			yield return new WaitForSeconds(0.5f);
			if(CookingScoreboard.instance.NumWaste > 0)
			{
				granny.SpeakMessage("[t:0.09]" + string.Format(Localization.LocalizeText("Not bad [w:0.4]Bryce.[w:0.3] We only wasted {0} pies."), CookingScoreboard.instance.NumWaste));
			}
			else
			{
				granny.SpeakMessage("[t:0.09]Wow [w:0.4]Bryce.[w:0.3] You didn't waste a single pie![w:0.4] I'm so proud.");
			}
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }

			// A pie caught before the table stopped must still be pushed before the ending begins.
			while(cookingPlayer.holdingPie){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(0.5f);
			granny.SpeakMessage("[t:0.09]Time to clean u[-]p");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }

			AudioController.Instance.StopLoop();
			AudioController.Instance.PlaySound("glitch");
			screenEffects.GlitchScreen(0.3f);
			yield return new WaitForSeconds(1.5f);
			granny.SpeakMessage("[t:0.09]What was that?");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }


			// CookingSequence ends here; FinalSequence runs as its own coroutine so
			// WaitForPlayerHit's StopAllCoroutines can cut it off.
			StartCoroutine(FinalSequence());
		}

		private IEnumerator FinalSequence()
		{
			DialogueSpeaker irvingDialogue = irving.GetComponent<DialogueSpeaker>();

			yield return new WaitForSeconds(1.5f);
			player.enabled = false;
			player.GetComponentInChildren<HumanDialogue>().face.SetEmotion(CharacterFace.Emotion.Quiet);
			// Tracking a point at float.MinValue on x makes both heads face left at height 5.
			player.GetComponentInChildren<HeadRotator>().TrackPoint(new Vector2(float.MinValue, 5));
			granny.GetComponentInChildren<HeadRotator>().TrackPoint(new Vector2(float.MinValue, 5));
			irving.MoveForward(3f);

			irvingDialogue.SpeakMessage("[e:Happy]Great pie, Granny.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			irving.GetComponentInChildren<Animator>().SetTrigger("piebite");

			yield return new WaitForSeconds(1.5f);
			irvingDialogue.SpeakMessage("Although, Bryce[w:0.5] it was a little overcooked.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			yield return new WaitForSeconds(0.5f);
			irvingDialogue.SpeakMessage("[e:Happy]You always did make a better fighter than a cook.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			yield return new WaitForSeconds(1f);

			granny.SpeakMessage("[e:Sad][t:0.09]Now just [p][t:0.06]what[w:0.4][t:0.09] is the meaning of this?");
			while(granny.isSpeaking){ yield return new WaitForEndOfFrame(); }
			yield return new WaitForSeconds(0.5f);

			irvingDialogue.SpeakMessage("[e:Happy]Combat Arena X[c:R][p]2 [w:0.3][c:B]of course.[w:0.3][e:Calm] GameFuna is handling development.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			yield return new WaitForSeconds(0.5f);
			irvingDialogue.SpeakMessage("They now own the rights to Chef Bryce.[w:0.3] You're being reassigned,[w:0.1] pal.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			player.SetOpponent(irving);
			player.ForceMove(true);

			yield return new WaitForSeconds(0.5f);
			DialogueSpeaker playerDialogue = player.GetComponent<DialogueSpeaker>();
			playerDialogue.SpeakMessage("[e:Quiet]I don't think so.");
			while(playerDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(0.25f);
			Animator playerAnim = player.GetComponentInChildren<Animator>();
			playerAnim.SetTrigger("throwjacket");
			AudioController.Instance.PlaySound("Fighter_RipClothes");

			yield return new WaitForSeconds(0.1f);

			screenEffects.FadeIn(Color.white, 0.5f, true);
			yield return new WaitForSeconds(1.5f);

			// Starts listening for Confirm in parallel; irving's remaining lines and strikes below
			// run only until the player presses it.
			StartCoroutine(WaitForPlayerHit());
			yield return new WaitForSeconds(1.5f);

			irvingDialogue.SpeakMessage("[e:Happy]Nice stance.[w:0.3] Just like I taught you.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			irving.MoveForward(2f);
			yield return new WaitForSeconds(1.5f);

			irvingDialogue.SpeakMessage("But you remember the last time you tried hitting me right?");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			irving.MoveForward(0.5f);
			yield return new WaitForSeconds(1.5f);

			irvingDialogue.SpeakMessage("That's right.[w:0.4] You remember that bad idea.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			irving.MoveForward(0.5f);
			yield return new WaitForSeconds(1.5f);

			irvingDialogue.SpeakMessage("Why don't you lower those fists?");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			irving.MoveForward(1f);
			player.ForceMove(true);
			yield return new WaitForSeconds(1.5f);

			irvingDialogue.SpeakMessage("Fine then.[w:0.4] I'll help you out.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			// From here irving targets the player and keeps striking; the lines below are spaced 5
			// seconds apart whatever the player does.
			irving.SetOpponent(player);
			irving.isStriking = true;

			yield return new WaitForSeconds(5f);
			irvingDialogue.SpeakMessage("Look.[w:0.4] If I beat you up much more you won't be good for anything.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(5f);
			irvingDialogue.SpeakMessage("Drop your fists.[w:0.4] Then we can talk about me not beating you to a pulp.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(5f);
			irvingDialogue.SpeakMessage("OK tough guy.[w:0.4] Lights out.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
		}

		/// <summary>
		/// Polls Confirm each frame; once it is pressed, the player strikes the granny, the oven
		/// shuts down, the loop music stops, and irving is halted and silenced.
		/// </summary>
		private IEnumerator WaitForPlayerHit()
		{
			while(!Input.GetButton("Confirm"))
			{
				yield return new WaitForEndOfFrame();
			}
			

			Animator playerAnim = player.GetComponentInChildren<Animator>();
			playerAnim.SetTrigger("grannystrike");

			// The hit effect appears 0.05 seconds after the strike trigger, at handHitMarker's
			// position at that moment.
			yield return new WaitForSeconds(0.05f);
			HitEffect.HitAt(player.handHitMarker.position, true, breakPieces: true);
			oven.ShutDown();
			AudioController.Instance.StopLoop();

			granny.GetComponentInChildren<HeadRotator>().enabled = false;
			granny.transform.localScale = new Vector2(-1, 1);
			granny.GetComponentInChildren<Animator>().SetTrigger("knockout");

			irving.anim.SetBool("movingforward", false);
			irving.enabled = false;
			irving.isStriking = false;
			DialogueSpeaker irvingDialogue = irving.GetComponent<DialogueSpeaker>();
			irvingDialogue.Interrupt(false);

			// irving is pushed back to x = -6 only if he stands to the right of it; at x = -4 he
			// is moved to -6, and at x = -7 he stays put.
			if(irving.transform.position.x > -6f)
			{
				irving.GetComponent<LerpPosition>().Position = new Vector2(-6f, irving.transform.position.y);
			}

			// Stops FinalSequence so its remaining lines and strikes do not run; PostHitSequence
			// is started after the stop so the stop does not affect it.
			StopAllCoroutines();
			StartCoroutine(PostHitSequence());
		}

		private IEnumerator PostHitSequence()
		{
			CharacterFace playerFace = player.anim.GetComponentInChildren<CharacterFace>();
			playerFace.SetEmotion(CharacterFace.Emotion.Quiet);
			yield return new WaitForSeconds(1.5f);
			playerFace.SetEmotion(CharacterFace.Emotion.Sad);

			yield return new WaitForSeconds(4f);
			DialogueSpeaker irvingDialogue = irving.GetComponent<DialogueSpeaker>();
			irvingDialogue.SpeakMessage("[t:0.09]Well...[w:0.4][t:0] You won't be fighting in Combat Arena.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }
			player.GetComponentInChildren<HeadRotator>().TrackCursorLookingForward();

			yield return new WaitForSeconds(0.5f);
			irvingDialogue.SpeakMessage("Striking an innocent NPC...[w:0.4] You won't be allowed in [t:0.06][p]ANY [t:0]game.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(1f);
			player.anim.SetTrigger("idle");
			irvingDialogue.SpeakMessage("What a shame.");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(0.5f);
			irving.GetComponentInChildren<Animator>().SetTrigger("piebite");

			yield return new WaitForSeconds(2.5f);
			irvingDialogue.SpeakMessage("Oh.[w:1] I almost forgot to do it...");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			yield return new WaitForSeconds(1.5f);
			irvingDialogue.SpeakMessage("[sound:Fighter_Announcer KO 2][i:KO_text]");
			while(irvingDialogue.isSpeaking){ yield return new WaitForEndOfFrame(); }

			// Slows time to a tenth while the wipe plays; OnWipeTransition restores it.
			Time.timeScale = 0.1f;
			screenEffects.WipeTransition(OnWipeTransition);
		}

		private void OnWipeTransition()
		{
			// Time.timeScale is global and outlives the scene load, so it is reset to 1 before
			// loading the next scene.
			Time.timeScale = 1;
			SceneLoader.Load("flashback_fighter_6");
		}
	}
}
