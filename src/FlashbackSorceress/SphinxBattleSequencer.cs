/*
 * Runs a quiz boss fight in which the enemy asks ten fixed riddles, and the player's moves each
 * turn are the answers to the latest one. PreTurnSequence speaks the question at questionNumber
 * and advances the counter after friendly pre-turns. GetUnitMoves then turns that question's
 * answers into correct or incorrect move copies, and OnMoveSelected silences any repeating
 * question. Once three questions have been asked, OnTurnStart launches a scripted chat routine
 * that polls questionNumber to pace its messages. When the list runs out, PreTurnSequence plays
 * the end sequence once, which stops the chat and kills the first enemy unit.
 */
using System;
using System.Collections.Generic;
using SonicBloom.Koreo;
using TMPro;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace FlashbackSorceress
{
	public class SphinxBattleSequencer : SpecialBattleSequencer
	{
		/// <summary>
		/// Each entry holds the spoken text, the index of the right answer, three answer labels,
		/// and whether the question repeats until a move is picked. A correctIndex of -1 makes
		/// every answer count as correct. SpeakQuestion matches the text "LOSER SAY WHAT?" exactly,
		/// so editing that string loses its special font.
		/// </summary>
		private readonly List<SphinxQuestion> QUESTIONS = new List<SphinxQuestion>
		{
			new SphinxQuestion("What is black,[w:0.4] white,[w:0.4] and re[c:F]a[c:B]d all over?[w:1.25]", 0, new List<string> {"A News Scroll", "A Lamassu", "A Wizard's Beard"}, true),
			new SphinxQuestion("And what walks on four legs at dawn,[w:0.4] two legs at day,[w:0.4] and three at night?[w:1.25]", 1, new List<string> {"A Lamassu", "A Human", "A Wizard's Beard"}, true),
			new SphinxQuestion("[t:0.12]OK...[w:0.4][t:0.04] How many eggs could a female cockatrice lay given a 4 month gestation period but disturbed at 2 months by a Lamassu only to resume 1 month later in a different roost?", 2, new List<string> {"12", "307", "2734"}, false),
			new SphinxQuestion("How many points on a Pyramid?[w:1.25]", 1, new List<string> {"3", "5", "A Wizard's Beard"}, true),
			new SphinxQuestion("[t:0.04]An old man sits down by a pond, watching the fish shimmer in the sun. His wife is beside him from dawn until dusk. At night he visits a cemetery to leave some flowers on his wife's grave, how?", 1, new List<string> {"She Drowned", "She Is A Wraith", "He Remarried"}, false),
			new SphinxQuestion("LOSER SAY WHAT?", 0, new List<string> {"A Wizard's Beard", "A Lamassu", "What?"}, false),
			new SphinxQuestion("And now for our sponsored question:[w:0.4] [c:G]which drink provides the most refreshment for gamers?", -1, new List<string> {"Popper's Rootbeer", "Popper's Rootbeer", "Popper's Rootbeer"}, false),
			new SphinxQuestion("What has a face but no eyes,[w:0.3] and arms[w:0.2] but no hands?", 1, new List<string> {"A Lamassu", "A Clock", "A Wizard's Clock"}, true),
			new SphinxQuestion("Uhh...[w:0.3] what has a bed but cannot sleep?[w:0.4] Runs[w:0.2] but cannot walk?", 2, new List<string> {"A Hill Giant", "A Wizard's Beard", "A River"}, true),
			new SphinxQuestion("My final question to you.[w:0.4] What's my middle name?", 2, new List<string> {"Primrose", "Deanna", "Trish"}, false)
		};

		/// <summary>
		/// Taken from the first enemy unit in Start; every question and the items warning are
		/// spoken through it.
		/// </summary>
		private DialogueSpeaker sphinxDialogue;
		/// <summary>
		/// Index of the next question to ask. PreTurnSequence advances it after each friendly
		/// pre-turn, so during the player's turn it is one past the question being answered.
		/// OnTurnStart and the chat routine also read it as a progress counter.
		/// </summary>
		private int questionNumber;

		/// <summary>
		/// Loaded in Start and used only for the one question whose text SpeakQuestion matches.
		/// </summary>
		private TMP_FontAsset runeFont;

		/// <summary>
		/// Handle to the latest RepeatQuestion loop, kept so InterruptRepeatingQuestion can stop
		/// it.
		/// </summary>
		private Coroutine repeatQuestionRoutine;

		/// <summary>
		/// Non-null once the chat script has started; OnTurnStart checks it to avoid a second copy,
		/// and EndFightSequence stops it.
		/// </summary>
		private Coroutine chatterRoutine;

		/// <summary>
		/// Guards the end sequence so it plays only once, because PreTurnSequence keeps being
		/// called for units after the questions run out.
		/// </summary>
		private bool battleEnded;

		private void Start()
		{
			runeFont = Resources.Load<TMP_FontAsset>("Fonts/pixelrunes");
			sphinxDialogue = BattleManager.instance.EnemyUnits[0].GetComponentInChildren<DialogueSpeaker>();
			// Not awaited; the items check runs alongside the fight.
			StartCoroutine(CheckForItems());

			AudioController.Instance.PlaySound("Audience_Clapping");
		}
		
		public override System.Collections.IEnumerator PreTurnSequence(BattleUnit unit)
		{
			if (OutOfRange())
			{
				if (!battleEnded)
				{
					// The flag is set only after this yield returns, that is, after the whole end
					// sequence has finished.
					yield return StartCoroutine(EndFightSequence());
				}
				battleEnded = true;
				
				// Every unit that reaches a pre-turn after the last question is disabled.
				unit.enabled = false;
			}
			else
			{
				if (unit.IsFriendly)
				{
					yield return new WaitForSeconds(0.5f);
					// questionNumber still holds the index of the question asked here, because it
					// is only advanced at the end of this routine.
					SphinxQuestion currentQuestion = QUESTIONS[questionNumber];
					yield return StartCoroutine(SpeakQuestion(currentQuestion));
					if (currentQuestion.repeat)
					{
						// Not awaited: the repeat loop keeps running into the player's turn until
						// OnMoveSelected stops it.
						repeatQuestionRoutine = StartCoroutine(RepeatQuestion(currentQuestion));
					}
				}
				
				yield return new WaitForSeconds(0.5f);

				if (unit.IsFriendly)
				{
					// Example: the first friendly pre-turn speaks QUESTIONS[0] and leaves
					// questionNumber at 1, which GetUnitMoves reads back as index 0.
					questionNumber++;
				}
			}
		}
		
		public override void OnMoveSelected(BattleUnit unit)
		{
			if (unit.IsFriendly)
			{
				// Only the player's choice silences the sphinx; an enemy move selection leaves any
				// repeat running.
				InterruptRepeatingQuestion();
			}
		}

		private void InterruptRepeatingQuestion()
		{
			// Interrupt cuts off speech in progress, while stopping the routine prevents the next
			// 7.5-second repeat.
			sphinxDialogue.Interrupt();
			if (repeatQuestionRoutine != null)
			{
				StopCoroutine(repeatQuestionRoutine);
			}
		}

		private System.Collections.IEnumerator RepeatQuestion(SphinxQuestion question)
		{
			// Never ends by itself; the only exit is StopCoroutine in InterruptRepeatingQuestion.
			while (true)
			{
				yield return new WaitForSeconds(7.5f);
				yield return StartCoroutine(SpeakQuestion(question));
			}
		}

		private System.Collections.IEnumerator SpeakQuestion(SphinxQuestion question)
		{
			// Matched on the exact text, so only this question is drawn in the rune font loaded in
			// Start.
			if (question.question == "LOSER SAY WHAT?")
			{
				sphinxDialogue.SpeakMessageWithFontOverride(question.question, runeFont);
			}
			else
			{
				sphinxDialogue.SpeakMessage(question.question);
			}

			// Ducks the music loop to 0.45 while the sphinx talks. Full volume returns once
			// isSpeaking turns false, which is checked at the end of each frame.
			AudioController.Instance.SetLoopVolume(0.45f);
				
			while (sphinxDialogue.isSpeaking)
			{
				yield return new WaitForEndOfFrame();
			}
				
			AudioController.Instance.SetLoopVolume(1f);
		}
		
		public override void OnTurnStart(BattleUnit unit)
		{
			// Chat begins on a turn that starts with questionNumber at 3, that is, after three
			// friendly pre-turns. The null check keeps later turns at 3 from starting a second
			// copy.
			switch (questionNumber)
			{
				case 3:
					if (chatterRoutine == null)
					{
						chatterRoutine = StartCoroutine(TwitchChatterSequence());
					}
					break;
			}
		}

		public override List<BattleMoveData> GetUnitMoves(BattleUnit unit)
		{
			List<BattleMoveData> moves = new List<BattleMoveData>();
			// questionNumber was already advanced by the friendly pre-turn, so subtracting one
			// selects the question just spoken.
			SphinxQuestion currentQuestion = QUESTIONS[questionNumber-1];
			foreach (string answer in currentQuestion.answers)
			{
				// Example: for the first question correctIndex is 0, so "A News Scroll" loads
				// Sphinx_CorrectAnswer and the other two load Sphinx_IncorrectAnswer. With -1, as
				// in the sponsored question, all three are correct.
				bool noCorrectAnswer = currentQuestion.correctIndex == -1;
				// IndexOf returns the first matching position, so answers with identical text are
				// all judged by the first one's index.
				bool correctAnswer = noCorrectAnswer || currentQuestion.correctIndex == currentQuestion.answers.IndexOf(answer);
				
				string resource = "Data/FlashbackSorceress/Moves/" + (correctAnswer ? "Sphinx_CorrectAnswer" : "Sphinx_IncorrectAnswer");
				BattleMoveData data = Resources.Load<BattleMoveData>(resource);

				// Each move is the result of Copy, and only that copy is given the answer text as
				// its displayed name.
				BattleMoveData copy = data.Copy();
				copy.displayedName = answer;

				moves.Add(copy);
			}

			return moves;
		}

		public override void OnLoseEncounter()
		{
			AudioController.Instance.PlaySound("Sphinx_Die");
		}

		private System.Collections.IEnumerator EndFightSequence()
		{
			// The chat loop never ends on its own, so it is stopped here before the chat is
			// closed.
			if (chatterRoutine != null)
			{
				StopCoroutine(chatterRoutine);
			}
			TwitchChatDisplayer.instance.CloseChat();

			yield return new WaitForSeconds(0.5f);
			// The sphinx dies only after the whole closing dialogue has played.
			yield return StartCoroutine(BattleManager.instance.StartBattleDialogue("FlashbackSphinxBossBattleEnd"));
			yield return new WaitForSeconds(0.5f);

			var sphinx = BattleManager.instance.EnemyUnits[0];
			AudioController.Instance.PlaySound("Sphinx_Death");
			sphinx.Die();
			yield return new WaitForSeconds(0.5f);

			AudioController.Instance.PlaySound("Audience_Clapping");
		}

		/// <summary>
		/// True once every question has been asked, that is, when questionNumber reaches
		/// QUESTIONS.Count (10).
		/// </summary>
		private bool OutOfRange()
		{
			return questionNumber >= QUESTIONS.Count;
		}

		private System.Collections.IEnumerator CheckForItems()
		{
			// Runs once from Start; if no object named ItemsPanel exists, the warning never plays.
			GameObject panelObj = GameObject.Find("ItemsPanel");
			if (panelObj != null)
			{
				ItemPanelInteractable itemsPanel = panelObj.GetComponent<ItemPanelInteractable>();
				// Sets the flag and then polls it every frame. The warning is spoken once other
				// code clears the flag, and at most once per fight.
				itemsPanel.hideOnCursorEnter = true;
				while (itemsPanel.hideOnCursorEnter)
				{
					yield return new WaitForEndOfFrame();
				}

				sphinxDialogue.SpeakMessage("Hey![w:0.3] Items are cheating.[w:0.5] Answer the question.");
			}
		}

		private System.Collections.IEnumerator TwitchChatterSequence()
		{
			// Icon codes and localized names are resolved once up front and reused throughout the
			// script.
			string pogchamp = TwitchChatDisplayer.instance.IconCode(ChatIcon.POGCHAMP);
			string facepalm = TwitchChatDisplayer.instance.IconCode(ChatIcon.FACEPALM);
			string dansgame = TwitchChatDisplayer.instance.IconCode(ChatIcon.DANSGAME);
			string kappa = TwitchChatDisplayer.instance.IconCode(ChatIcon.KAPPA);
			string dogger = TwitchChatDisplayer.instance.IconCode(ChatIcon.DOGGER);
			string weaselkid = TwitchChatDisplayer.instance.IconCode(ChatIcon.WEASELKID);
			string sleeper = TwitchChatDisplayer.instance.IconCode(ChatIcon.SLEEPER);
			string bandito = Localization.LocalizeText("bandito7");
			string josh = Localization.LocalizeText("MODERATOR_JOSH");

			yield return new WaitForSeconds(1.5f);

			TwitchChatDisplayer.instance.OpenChat();

			yield return new WaitForSeconds(0.5f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("its 2734"), bandito);

			yield return new WaitForSeconds(2f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("i just watched TrevorX play this battle"), bandito);
			yield return new WaitForSeconds(1f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("its 2734"), bandito);

			yield return new WaitForSeconds(2f);
			TwitchChatDisplayer.instance.AddMessage($"<b><color=red>{Localization.LocalizeText("!! AS A REMINDER: this is a SPOILER FREE stream. Breaking this rule will RESULT IN A BAN !!")}</color></b>", josh);

			yield return new WaitForSeconds(3f);

			// Five facepalm icons, each after a random wait of 0 to 2 seconds, since Random.value
			// lies in [0, 1].
			for (int i = 0; i < 5; i++)
			{
				yield return new WaitForSeconds(UnityEngine.Random.value * 2f);
				TwitchChatDisplayer.instance.AddMessage(facepalm, "");
			}

			// Each of these waits polls questionNumber every frame to pace the script to the quiz;
			// this one holds until the fourth question has been asked.
			while (questionNumber < 4)
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1f);
			TwitchChatDisplayer.instance.AddMessage(kappa, ""); 
			yield return new WaitForSeconds(2f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("tough one lol..."), "");
			yield return new WaitForSeconds(3f);
			TwitchChatDisplayer.instance.AddMessage(dogger, "");

			// Holds until the fifth question, the old man riddle, has been asked.
			while (questionNumber < 5)
			{
				yield return new WaitForEndOfFrame();
			}
			TwitchChatDisplayer.instance.AddMessage(pogchamp, "");
			yield return new WaitForSeconds(0.5f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("she is a wraith"), bandito);
			yield return new WaitForSeconds(2f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("TrevorX had trouble with that one..."), bandito);
			yield return new WaitForSeconds(1.5f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("she's a wraith!"), bandito);
			yield return new WaitForSeconds(1f);
			TwitchChatDisplayer.instance.AddMessage(dansgame, "");
			yield return new WaitForSeconds(3f);
			TwitchChatDisplayer.instance.AddMessage($"<b><color=red>{Localization.LocalizeText("!! USER bandito7, THIS IS YOUR LAST WARNING. FURTHER RULES INFRINGMENTS WILL RESULT IN A BAN !!")}</color></b>", josh);
			yield return new WaitForSeconds(2f);
			TwitchChatDisplayer.instance.AddMessage(pogchamp, "");

			// Holds until the sixth question has been asked.
			while (questionNumber < 6)
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1.5f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("a wzzards braed"), bandito);
			yield return new WaitForSeconds(1f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("** a wizard's beard"), bandito);
			yield return new WaitForSeconds(2.5f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("ban me bro") +  " " + dansgame, bandito);
			TwitchChatDisplayer.instance.AddMessage($"<b><color=red>{Localization.LocalizeText("USER bandito7 HAS BEEN BANNED FROM CHAT")}</color></b>", "[~]");
			yield return new WaitForSeconds(2f);

			// Twenty messages, each 0 to 0.5 seconds apart. The outer coin chooses between the
			// dansgame icon and the inner pair, and the inner coin picks hashtag or facepalm.
			for (int i = 0; i < 20; i++)
			{
				yield return new WaitForSeconds(UnityEngine.Random.value * 0.5f);
				if (CustomRandom.Bool())
				{
					if (CustomRandom.Bool())
					{
						TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito"), "");
					}
					else
					{
						TwitchChatDisplayer.instance.AddMessage(facepalm, "");
					}
				}
				else
				{
					TwitchChatDisplayer.instance.AddMessage(dansgame, "");	
				}
			}
			yield return new WaitForSeconds(UnityEngine.Random.value * 1.5f);
			TwitchChatDisplayer.instance.AddMessage(weaselkid, "");
			
			// Holds until the seventh question, the sponsored one, has been asked.
			while (questionNumber < 7)
			{
				yield return new WaitForEndOfFrame();
			}
			
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("seriously?"), "");

			for (int i = 0; i < 5; i++)
			{
				yield return new WaitForSeconds(UnityEngine.Random.value * 0.5f);
				if (CustomRandom.Bool())
				{
					TwitchChatDisplayer.instance.AddMessage(facepalm, "");
				}
				else
				{
					TwitchChatDisplayer.instance.AddMessage(dansgame, "");	
				}

			}
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("immersion = destroyed") + " " + weaselkid, "");
			yield return new WaitForSeconds(3f);
			
			// Random.Range with int bounds excludes the upper one, so message is 0 to 4 and every
			// case is reachable. This filler runs until questionNumber reaches 10, the last
			// question.
			while (questionNumber < 10)
			{
				int message = UnityEngine.Random.Range(0, 5);
				switch (message)
				{
					case 0:
						TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito"), "");					
						break;
					case 1:
						TwitchChatDisplayer.instance.AddMessage(sleeper + " " + sleeper + " " + sleeper, "");					
						break;
					case 2:
						TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito") + " " + kappa, "");					
						break;
					case 3:
						TwitchChatDisplayer.instance.AddMessage(dogger, "");
						break;
					case 4:
						TwitchChatDisplayer.instance.AddMessage(sleeper, "");					
						break;
				}
				yield return new WaitForSeconds(UnityEngine.Random.value * 2f);
			}
			yield return new WaitForSeconds(1f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("i made a new account"), Localization.LocalizeText("bandito8_f_u_mods"));
			yield return new WaitForSeconds(3f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("her name is trish"), Localization.LocalizeText("bandito8_f_u_mods"));
			yield return new WaitForSeconds(0.5f);
			TwitchChatDisplayer.instance.AddMessage(pogchamp, "");
			yield return new WaitForSeconds(3f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("f*** you mods"), Localization.LocalizeText("bandito8_f_u_mods"));
			yield return new WaitForSeconds(0.5f);
			TwitchChatDisplayer.instance.AddMessage($"<b><color=red>{Localization.LocalizeText("USER bandito8_f_u_mods HAS BEEN BANNED FROM CHAT")}</color></b>", "[~]");
			yield return new WaitForSeconds(3f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito") + " " + kappa, "");	
			yield return new WaitForSeconds(1f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito"), "");
			yield return new WaitForSeconds(1.5f);
			TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito"), "");

			// Endless loop, stopped only by EndFightSequence. The first roll picks the kappa
			// message with chance 1/3. Otherwise a fresh roll picks the pogchamp one with 1/3 of
			// the remaining 2/3, that is 2/9, leaving 4/9 for the plain hashtag.
			while (true)
			{
				yield return new WaitForSeconds(UnityEngine.Random.value * 0.5f);
				if (UnityEngine.Random.Range(0, 3) == 0)
				{
					TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito") + " " + kappa, "");	
				}
				else if (UnityEngine.Random.Range(0, 3) == 0)
				{
					TwitchChatDisplayer.instance.AddMessage(pogchamp + " " + Localization.LocalizeText("#freebandito"), "");
				}
				else
				{
					TwitchChatDisplayer.instance.AddMessage(Localization.LocalizeText("#freebandito"), "");
				}
			}
		}
	}
}
