/*
 * A spellcasting fighter that fights from a mana pool before falling back to the striking
 * behaviour it inherits. While casting, Update walks it toward CASTING_POSITION_X once the round
 * is 2.5 seconds old, pushes the opponent back when within 3.5 units, and casts a swords or
 * void-zone spell whenever castTimer passes castCooldown. Every attack spends mana through
 * UseMana, which updates the mana bar, plays two one-time dialogue lines and, at zero, moves the
 * state from Casting through InBetween to OOM after one second. The spells land later from
 * animation keyframes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace FlashbackFighter
{
	public class AIChandrelle : AIBasicStriking
	{
		[Header("Chandrelle")]
		[SerializeField] private TMP_FontAsset spellCastFont;

		/// <summary>
		/// Only moves forward: Casting to InBetween on exhaustion, then OOM a second later; nothing
		/// here sets it back to Casting.
		/// </summary>
		private CastState castState = CastState.Casting;
		private enum CastState
		{
			Casting,
			InBetween,
			OOM,
		}

		[SerializeField] private GameObject glitchingBody;
		[SerializeField] private GameObject defaultBody;

		[SerializeField] private Color spritesColor;

		[SerializeField] private List<LerpAlpha> swords;
		private FighterController.StrikeType swordStrike;

		[SerializeField] private Animation phantomHand;
		[SerializeField] private Transform voidZone;

		[HideInInspector] public float remainingMana;

		private const float CASTING_POSITION_X = 6f;
		private const float MANA_COST_MODIFIER = 1.5f;

		/// <summary>
		/// Starting at -1 delays the first spell to 4 seconds of casting instead of 3.
		/// </summary>
		private float castTimer = -1f;
		private float castCooldown = 3f;

		/// <summary>
		/// Counts repeats of the same spell; ChooseSpell forces the other spell once it exceeds 1.
		/// </summary>
		private int consecutiveSpellCount = 0;
		private bool lastSpellWasSwords = false;

		private int dialogueIndex = 0;

		public bool Casting => castState == CastState.Casting;

		protected override void Start()
		{
			base.Start();

			remainingMana = 0.96f;
			HealthBarUI.instance.SetOpponentMana(remainingMana);

			SetColoredSpritesColor(spritesColor);
		}

		public void GlitchOut()
		{
			AudioController.Instance.PlaySound("glitch");
			defaultBody.gameObject.SetActive(false);
			glitchingBody.gameObject.SetActive(true);

			GetComponent<FlashbackDialogue>().ReFindFaceAndMouth();
		}

		protected override bool Strike(FighterController.StrikeType type)
		{
			ChooseNextStrike();
			return base.Strike(type);
		}

		protected override void StartHitWarning()
		{
			face.SetEmotion(CharacterFace.Emotion.Quiet);
			base.StartHitWarning();
		}

		protected override void Update()
		{
			if (InGameOptions.Paused) return;

			// Stand still and do incantations if mana is available
			if (castState == CastState.Casting)
			{
				if (FightSequencer.instance.TimeSinceRoundStart > 2.5f)
				{
					if (transform.position.x < CASTING_POSITION_X)
					{
						Move(false, true, false);
					}
					else
					{
						Move(false, false, false);
					}
				}

				// Normal attack interactions
				if (InRange(3.5f))
				{
					KnockBackAttack();
				}

				// Count up to the next spell
				castTimer += Time.deltaTime;
				if (castTimer > castCooldown)
				{
					castTimer = 0f;
					ChooseSpell();
				}
			}
			else if (castState == CastState.InBetween)
			{
				// Do nothing
			}
			// Return to OOM behavior if mana is gone
			else if (castState == CastState.OOM)
			{
				base.Update();
			}
		}

		/// <summary>
		/// Player strikes only get the inherited reaction once mana is gone, so while casting they
		/// are ignored here.
		/// </summary>
		protected override void OnPlayerStrike(FighterController.StrikeType type)
		{
			if (remainingMana <= 0f)
			{
				base.OnPlayerStrike(type);
			}
		}

		#region spell selection

		private void ChooseSpell()
		{
			// Trace from the initial state: swords leaves the count at 0, a second swords raises
			// it to 1, a third to 2, and the next call forces the void zone and resets it.
			if (consecutiveSpellCount > 1)
			{
				if (lastSpellWasSwords)
				{
					StartVoidZoneAttack();
				}
				else
				{
					StartSwordsAttack();
				}
				consecutiveSpellCount = 0;
			}
			else if (UnityEngine.Random.Range(0, 2) == 0)
			{
				StartSwordsAttack();
				if (lastSpellWasSwords)
					consecutiveSpellCount++;
				else
					consecutiveSpellCount = 0;
			}
			else
			{
				StartVoidZoneAttack();
				if (!lastSpellWasSwords)
					consecutiveSpellCount++;
				else
					consecutiveSpellCount = 0;
			}
		}

		#endregion spell selection

		#region mana and mana exhaustion

		/// <summary>
		/// Each call costs amount times 1.5, so the usual 0.075 removes 0.1125. From 0.96 the third
		/// use drops below 0.65, the seventh below 0.2, and the ninth clamps to zero and returns
		/// false, so the spell that spent the last mana is not cast.
		/// </summary>
		private bool UseMana(float amount)
		{
			remainingMana = Mathf.Max(0f, remainingMana - amount * MANA_COST_MODIFIER);
			HealthBarUI.instance.SetOpponentMana(remainingMana);

			// dialogueIndex makes each line play once and in order, since the second check needs
			// the first to have run.
			if (remainingMana < 0.65f && dialogueIndex == 0)
			{
				dialogueIndex++;
				StartCoroutine(SpeakMessage("[e:Happy]Heh.[w:0.4] You're holding out longer than I thought![w:0.5]"));
			}
			if (remainingMana < 0.2f && dialogueIndex == 1)
			{
				dialogueIndex++;
				StartCoroutine(SpeakMessage("[e:Quiet]Almost out of mana...[w:0.4] damn.[w:0.4]"));
			}

			if (remainingMana <= 0f)
			{
				OnManaExhausted();
				return false;
			}

			return true;
		}

		private void OnManaExhausted()
		{
			moveSpeed = 3f;
			anim.SetBool("outofmana", true);
			castState = CastState.InBetween;
			StartCoroutine(WaitThenOOMState());
			attackRange = 3.5f;
		}

		private IEnumerator WaitThenOOMState()
		{
			yield return new WaitForSeconds(1f);
			castState = CastState.OOM;
		}

		private IEnumerator SpeakMessage(string message)
		{
			var speaker = GetComponent<DialogueSpeaker>();

			yield return new WaitUntil(() => !speaker.isSpeaking);

			speaker.SpeakMessage(message);
		}

		#endregion mana and mana exhaustion

		#region attacks

		private void KnockBackAttack()
		{
			if (!hitAnimationBlocked)
				anim.SetTrigger("knockback");
			phantomHand.Play();
			AudioController.Instance.PlaySoundDelayed("Chandrelle_ForcePush", 0.25f, 1f, 1f);

			// The knockback and its mana cost happen even when UseMana reports exhaustion, since
			// its result is not checked here.
			opponent.KnockBack(5f);

			UseMana(0.075f);
		}

		private void StartVoidZoneAttack()
		{
			if (UseMana(0.075f))
			{
				CustomCoroutine.WaitThenExecute(1.25f, StartHitWarning);
				lastSpellWasSwords = false;
				AudioController.Instance.PlaySoundDelayed("Chandrelle_PhantomSword_Big", 1f, 1f, 1f);
				SpeakSpell("voidzone");
				StartCoroutine(StopHitAnimation(2f));

				voidZone.transform.position = new Vector2(opponent.transform.position.x, voidZone.transform.position.y);
				voidZone.GetComponentInChildren<Animation>().Play();
				// Update has just reset castTimer to 0, so this leaves it at -0.5 and the next
				// spell comes 3.5 seconds later.
				castTimer -= 0.5f;
			}
		}

		private void StartSwordsAttack()
		{
			if (UseMana(0.075f))
			{
				StartHitWarning();

				lastSpellWasSwords = true;
				anim.SetTrigger("swordsattack");
				SpeakSpell("swordparty");
				swordStrike = CustomRandom.Bool() ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
				// Keeps KnockBackAttack from setting its animation trigger until OnSwordsKeyframe
				// clears this flag.
				hitAnimationBlocked = true;
			}
		}

		private void SpeakSpell(string spellMessage)
		{
			var speaker = GetComponent<DialogueSpeaker>();
			if (!speaker.isSpeaking)
			{
				speaker.SpeakMessageWithFontOverride(spellMessage, spellCastFont);
			}
		}

		#endregion attacks

		#region swords keyframes

		private void OnSwordFadeInKeyframe()
		{
			foreach (LerpAlpha sword in swords)
			{
				sword.SetColor(new Color(1f, 1f, 1f, 0f));
				sword.intendedAlpha = 1f;
			}
		}

		private void OnSwordHintKeyframe()
		{
			foreach (LerpAlpha sword in swords)
			{
				// The list index is compared with the strike's enum value, so swords must be
				// ordered like StrikeType; every sword except the one matching the coming strike
				// fades to 25% alpha.
				if (swords.IndexOf(sword) != (int)swordStrike)
				{
					sword.intendedAlpha = 0.25f;
				}
			}
		}

		private void OnSwordsKeyframe()
		{
			HitOpponent(swordStrike, 0f, HIT_DELAY);
			foreach (LerpAlpha sword in swords)
			{
				sword.intendedAlpha = 0f;
			}
			hitAnimationBlocked = false;
			EndHitWarning();
		}

		#endregion swords keyframes

		#region void zone keyframes

		private void OnVoidZoneHitKeyframe()
		{
			// The zone was placed at the opponent's x when cast, so the hit lands only if they are
			// still within 1.3 units of it when this keyframe fires.
			if (Mathf.Abs(voidZone.transform.position.x - opponent.transform.position.x) < 1.3f)
			{
				HitOpponent(FighterController.StrikeType.Unstoppable, 0f, HIT_DELAY);
			}
			EndHitWarning();
		}

		#endregion void zone keyframes
	}
}
