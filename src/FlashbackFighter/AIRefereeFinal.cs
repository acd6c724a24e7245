/*
 * A referee for the final sequence that walks forward until it reaches intendedX, which
 * MoveForward pushes further. While isStriking is set, it strikes with a random type each time
 * more than 0.05 seconds have built up. A bite animation event opens the mouth, restarts the crumb
 * particles after 0.1 seconds and closes the mouth after 0.15.
 */
using UnityEngine;

namespace FlashbackFighter
{
	public class AIRefereeFinal : AIFighterController
	{
		[Header("Final Sequence")]
		[SerializeField] private ParticleSystem crumbs;

		private float intendedX;
		private float strikeTimer;
		private const float STRIKE_TIME = 0.05f;

		[HideInInspector] public bool isStriking = false;

		protected override void Start()
		{
			base.Start();

			intendedX = transform.position.x;
		}

		public void MoveForward(float amount)
		{
			intendedX += amount;
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;

			if (transform.position.x < intendedX)
			{
				Move(false, true, false);
			}
			else
			{
				anim.SetBool("movingforward", false);
			}

			if(isStriking)
			{
				strikeTimer += Time.deltaTime;
				if (strikeTimer > STRIKE_TIME)
				{
					Strike((FighterController.StrikeType)Random.Range(0,3));
					strikeTimer = 0f;
				}

			}
		}

		private void OnBiteKeyframe()
		{
			var mouth = GetComponentInChildren<CharacterMouth>();
			mouth.OpenMouth();
			CustomCoroutine.WaitThenExecute(0.15f, mouth.CloseMouth);
			CustomCoroutine.WaitThenExecute(0.1f, PlayCrumbs);

			AudioController.Instance.PlaySoundWithPitch("UseItem_Pie", 0.9f, 0.1f);
		}

		private void PlayCrumbs()
		{
			// Stopping first makes each bite restart the burst even if the last one is still
			// playing.
			crumbs.Stop();
			crumbs.Play();
		}
	}
}
