/*
 * Runs a ghost opponent that is drawn in a hidden color unless the cursor is over it, or while it
 * is striking or knocked out. Once activated, it switches every 5 seconds between hanging back 6
 * units to the opponent's right and closing to 2.5 units, where it strikes twice, 0.3 s apart,
 * every 3 seconds. A player strike while it hangs back makes it appear beside the player, strike
 * once, and retreat hidden. The ghostStriking flag pauses that loop and the cursor reveal while a
 * strike sequence runs.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackFighter
{
	public class AIChampionGhost : AIFighterController
	{
		[SerializeField] private MaterialSwapper swapper;
		[SerializeField] private Color hiddenColor;
		[SerializeField] private Color revealedColor;

		[SerializeField] private ParticleSystem cursorParticles;

		private bool hidden;
		private bool closeRange;
		private float rangeSwitchTimer;
		private float strikeTimer;
		private bool ghostStriking;
		private float strikeTime = 3f;
		private float rangeSwitchTime = 5f;
		private bool activated;

		protected override void Start()
		{
			base.Start();
			SetHidden(true);
			// The ghost stays idle until Activate or Reset sets this flag.
			activated = false;
		}

		private void OnDisable()
		{
			// Setting ghostStriking here blocks the movement loop and the cursor reveal until
			// Reset clears the flag.
			ghostStriking = true;
			ParticleSystem.EmissionModule emission = cursorParticles.emission;
			emission.rateOverTime = 0f;
		}

		public void Activate()
		{
			activated = true;
		}

		public void Reset()
		{
			currentHealth = maxHealth;
			rangeSwitchTimer = 0f;
			strikeTimer = 0f;
			closeRange = false;
			ghostStriking = false;
			activated = true;
			SetHidden(true);
			cursorParticles.gameObject.SetActive(true);
			SetInputEvents();
		}

		protected override void OnKO()
		{
			base.OnKO();
			SetHidden(false);
			cursorParticles.gameObject.SetActive(false);
		}

		protected override void OnPlayerStrike(FighterController.StrikeType type)
		{
			if (!closeRange && !ghostStriking)
			{
				StartCoroutine(GhostHitPlayer());
			}
		}

		protected override void OnHit(FighterController.StrikeType type, float knockBack = 0f)
		{
			base.OnHit(type, knockBack);
			if (closeRange)
			{
				// A hit taken up close makes the ghost hang back 0.3 s later.
				CustomCoroutine.WaitThenExecute(0.3f, new System.Action(BackOff));
			}
		}

		private void BackOff()
		{
			closeRange = false;
		}

		private IEnumerator GhostHitPlayer()
		{
			ghostStriking = true;
			yield return new WaitForSeconds(0.25f);
			SetHidden(false);
			GetComponent<LerpPosition>().Position = opponent.transform.position + Vector3.right * 2.5f;
			yield return new WaitForSeconds(0.25f);
			RandomStrike();
			// After a knockout the ghost stays revealed and ghostStriking stays set, so the loop
			// in Update stops.
			if (!KnockedOut)
			{
				yield return new WaitForSeconds(0.25f);
				SetHidden(true);
				ghostStriking = false;
				GetComponent<LerpPosition>().Position = opponent.transform.position + Vector3.right * 6f;
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			Cursor cursor = other.GetComponent<Cursor>();
			if (cursor != null && !ghostStriking)
			{
				SetHidden(false);
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			Cursor cursor = other.GetComponent<Cursor>();
			if (cursor != null && !ghostStriking)
			{
				SetHidden(true);
			}
		}

		private void SetHidden(bool hidden)
		{
			swapper.SwapColor(hidden ? hiddenColor : revealedColor, null, false);
			this.hidden = hidden;
		}

		private void RandomStrike()
		{
			Strike((FighterController.StrikeType) Random.Range(0, 3));
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;
			ParticleSystem.EmissionModule emission = cursorParticles.emission;
			// The particles emit 20 per second at the cursor while the ghost is revealed and none
			// while it is hidden.
			emission.rateOverTime = hidden ? 0f : 20f;
			cursorParticles.transform.position = Cursor.instance.transform.position;
			if (!ghostStriking && activated)
			{
				rangeSwitchTimer += Time.deltaTime;
				if (rangeSwitchTimer > rangeSwitchTime)
				{
					// Switching range also clears the strike timer. A close phase lasts 5 s and
					// its first strike pair comes at 3 s, so each close phase gets one pair.
					closeRange = !closeRange;
					rangeSwitchTimer = 0f;
					strikeTimer = 0f;
				}
				if (closeRange)
				{
					GetComponent<LerpPosition>().Position = opponent.transform.position + Vector3.right * 2.5f;
					strikeTimer += Time.deltaTime;
					if (strikeTimer > strikeTime)
					{
						RandomStrike();
						CustomCoroutine.WaitThenExecute(0.3f, new System.Action(RandomStrike));
						strikeTimer = 0f;
					}
				}
				else
				{
					GetComponent<LerpPosition>().Position = opponent.transform.position + Vector3.right * 6f;
				}
			}
		}
	}
}
