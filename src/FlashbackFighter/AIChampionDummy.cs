/*
 * Runs the champion boss fight as a series of health phases. Every 3.5 seconds the champion makes
 * a random strike, and once health falls below 70% it may swing the health bar instead. Below 25%
 * it switches to an eyeball face, where the player's hits only land when the hit slider is inside
 * its bounds, and missing slows time and hits the player instead. Face changes go through
 * ShowFace, which keeps the dialogue component pointed at the visible face, and phase changes are
 * reported to the fight sequencer by message.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackFighter
{
	public class AIChampionDummy : AIFighterController
	{
		[Header("Champion Dummy")]
		[SerializeField] private CharacterFace championFace;
		[SerializeField] private CharacterFace playerFace;
		[SerializeField] private CharacterFace eyeFace;

		[SerializeField] private ParticleSystem smokeParticles;

		[SerializeField] private Animator KOAnim;
		[SerializeField] private GameObject defaultAnim;

		private float strikeTimer;
		private const float STRIKE_TIME = 3.5f;
		private FighterController.StrikeType queuedStrike;
		private bool firstTimeHitYourself;
		private bool halfHealth;
		private bool lastStrikeWasSwing;
		private bool quarterHealth;

		private void OnStrikeKeyframe()
		{
			HitOpponent(queuedStrike, 0f, HIT_DELAY);
		}

		/// <summary>
		/// Reset restores full health and the champion face and hides the hit slider, so both
		/// health phases can trigger again.
		/// </summary>
		public void Reset()
		{
			currentHealth = maxHealth;
			strikeTimer = 0f;
			halfHealth = false;
			quarterHealth = false;
			ShowChampionFace();
			HitSlider.instance.gameObject.SetActive(false);
		}

		public void ShowChampionFace()
		{
			ShowFace(championFace);
		}

		public void ShowFighterFace()
		{
			ShowFace(playerFace);
			playerFace.SetEmotion(CharacterFace.Emotion.Quiet);
		}

		public void ClearFace()
		{
			ShowFace(null);
		}

		/// <summary>
		/// All three faces are hidden first, so at most one is visible. Passing null leaves none
		/// shown and keeps the dialogue's previous face and mouth.
		/// </summary>
		private void ShowFace(CharacterFace face)
		{
			championFace.gameObject.SetActive(false);
			playerFace.gameObject.SetActive(false);
			eyeFace.gameObject.SetActive(false);
			if (face != null)
			{
				face.gameObject.SetActive(true);
				HumanDialogue dialogue = GetComponent<HumanDialogue>();
				dialogue.face = face;
				dialogue.mouth = face.mouth;
			}
			smokeParticles.Play();
		}

		protected override void OnHit(FighterController.StrikeType type, float knockBack = 0f)
		{
			// During the eyeball phase a hit lands only inside the slider bounds. A miss turns the
			// strike back on the player, and the slider input is confirmed either way. Knockback
			// is always zero.
			if (eyeFace.isActiveAndEnabled)
			{
				if (HitSlider.instance.WithinHitBounds)
				{
					AudioController.Instance.PlaySound("Fighter_EyeballHit");
					base.OnHit(type, 0f);
				}
				else
				{
					StartCoroutine(DoHitYourself(type));
				}
				HitSlider.instance.ConfirmInput();
			}
			else
				base.OnHit(type, 0f);
		}

		private IEnumerator WaitThenShowChampionFace(float wait)
		{
			yield return new WaitForSeconds(wait);
			if (!eyeFace.isActiveAndEnabled)
				ShowChampionFace();
		}

		private IEnumerator DoHitYourself(FighterController.StrikeType type)
		{
			AudioController.Instance.PlaySound("Fighter_HitYourself");
			float timeScale = 0.1f;
			Time.timeScale = timeScale;
			playerFace.SetEmotion(CharacterFace.Emotion.Calm);
			// WaitForSeconds uses scaled time, so 0.1 s at a time scale of 0.1 lasts about one
			// real second of slow motion.
			yield return new WaitForSeconds(timeScale * 1f);
			opponent.TakeHit(type, 2f);
			HitEffect.HitAt(opponent.transform.position, false, true);
			playerFace.SetEmotion(CharacterFace.Emotion.Quiet);
			Time.timeScale = 1f;
			if (!firstTimeHitYourself)
			{
				firstTimeHitYourself = true;
				// The sequencer is told only the first time the player hits themselves.
				FightSequencer.instance.SendMessage("OnHitYourself");
			}
		}

		private void BeginStrike(FighterController.StrikeType type)
		{
			StartCoroutine(StopHitAnimation(1.25f));
			queuedStrike = type;
			anim.SetTrigger("strike" + type.ToString());
		}

		protected override void OnKO()
		{
			base.OnKO();
			KOAnim.gameObject.SetActive(true);
			defaultAnim.gameObject.SetActive(false);
			// From here on, strike triggers go to the knockout animator instead of the default
			// one.
			anim = KOAnim;
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;
			// Defense is 0.65 while the champion face shows or once the eyeball phase has begun,
			// and 1 otherwise.
			float spriteDefense = (championFace.isActiveAndEnabled || quarterHealth) ? 0.65f : 1f;
			damageStats.bottomDefense = spriteDefense;
			damageStats.midDefense = spriteDefense;
			damageStats.topDefense = spriteDefense;

			strikeTimer += Time.deltaTime;
			if (strikeTimer > STRIKE_TIME)
			{
				strikeTimer = 0f;
				// A bar swing needs the 70% phase, a coin flip above 0.5 and a last action that
				// was not a swing, so two swings never happen in a row.
				if (halfHealth && !lastStrikeWasSwing && Random.value > 0.5f)
				{
					SwingingHealthBar.instance.Swing();
					lastStrikeWasSwing = true;
				}
				else
				{
					BeginStrike((FighterController.StrikeType) Random.Range(0, 3));
					lastStrikeWasSwing = false;
				}
			}

			// Bar swing 1
			float healthPercent = currentHealth / maxHealth;
			if (healthPercent < 0.7f && !halfHealth)
			{
				halfHealth = true;
				// Taking one off the timer delays the next strike by a second after the first bar
				// swing.
				strikeTimer--;
				SwingingHealthBar.instance.Swing();
				FightSequencer.instance.SendMessage("OnBarSwing");
			}
			else if (healthPercent < 0.25f && !quarterHealth)
			{
				StopCoroutine(WaitThenShowChampionFace(0f));
				ShowFace(eyeFace);
				HitSlider.instance.gameObject.SetActive(true);
				quarterHealth = true;
				FightSequencer.instance.SendMessage("OnEyeballPhase");
			}

			// The speed rises as health falls inside the eyeball phase: 2 at 25% health, 3.8 at
			// 10% and 5 at zero.
			HitSlider.instance.slideSpeed = 2f + (1f - healthPercent / 0.25f) * 3f;
		}
	}
}
