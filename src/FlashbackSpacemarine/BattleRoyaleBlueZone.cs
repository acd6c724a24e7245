/*
 * Moves a damaging box collider between two local positions according to a normalized cover
 * progression, and draws arrows that guide the player. SetNextProgression only records where the
 * next shrink will end, and the arrow check reads it. ProgressTo then animates coverProgression
 * toward a target over a given number of seconds. Each Update places the zone from
 * coverProgression. About every half second, Update damages the player and any active enemy whose
 * position lies inside the collider, and then re-aims the arrows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class BattleRoyaleBlueZone : MonoBehaviour
	{
		#region Singleton
		public static BattleRoyaleBlueZone instance;
		#endregion

		#region Serialized Fields
		[SerializeField] private BoxCollider2D damageCollider;
		[SerializeField] private Vector2 startPos;
		[SerializeField] private Vector2 endPos;
		[SerializeField] private Vector2 circleCenter;
		[SerializeField] private Transform directionArrows;
		#endregion

		#region Private Fields
		private LerpColor arrowsColor;
		/// <summary>
		/// This starts at float.MinValue on both axes, so until SetNextProgression runs, the arrow
		/// check compares against a point far outside the level.
		/// </summary>
		private Vector2 nextPosition = new Vector2(float.MinValue, float.MinValue);
		/// <summary>
		/// A value of 0 puts the zone at startPos and 1 puts it at endPos. DoProgressTo writes this
		/// value and Update reads it every frame.
		/// </summary>
		private float coverProgression;
		private Coroutine progressRoutine;
		private float damageTimer;
		/// <summary>
		/// Each tick deals 0.5 damage every DAMAGE_FREQUENCY seconds, which is a little under 1 per
		/// second. The tick fires on the first frame after 0.5 s have passed, and any overshoot is
		/// dropped when the timer resets.
		/// </summary>
		private float damageAmount = 0.5f;
		private const float DAMAGE_FREQUENCY = 0.5f;
		#endregion

		private void Awake()
        {
			instance = this;
        }

		private void Start()
        {
			// The arrows' LerpColor is fetched in Start, so SetArrowsShown depends on Start having
			// run first.
			arrowsColor = directionArrows.GetComponentInChildren<LerpColor>();
        }

        public void SetNextProgression(float progression)
		{
			// This does not move the zone. For example, startPos (0,0), endPos (10,0) and
			// progression 0.4 give nextPosition (4,0), which the arrow check uses.
			nextPosition = Vector2.Lerp(startPos, endPos, progression);
		}

		public void ProgressTo(float normalizedProgression, float seconds)
		{
			// Stopping the running shrink prevents two coroutines from writing coverProgression at
			// once. The new one starts from wherever the old one left off.
			if (progressRoutine != null) StopCoroutine(progressRoutine);
			progressRoutine = StartCoroutine(DoProgressTo(normalizedProgression, seconds));
		}

		void SetArrowsShown(bool shown)
        {
			arrowsColor.intendedColor = shown ? arrowsColor.c1 : arrowsColor.c2;
        }

		IEnumerator DoProgressTo(float progression, float seconds)
		{
			float timer = 0;
			// The lerp starts from the current value. For example, going from 0.4 to 0.65 over 25
			// s gives 0.4 + 0.25 × 10/25 = 0.5 at 10 s.
			float startProgression = coverProgression;
			while (timer < seconds)
			{
				timer += Time.deltaTime;
				// On the last frame, timer/seconds can pass 1, and Mathf.Lerp clamps it. If
				// seconds is 0, the loop never runs.
				coverProgression = Mathf.Lerp(startProgression, progression, timer / seconds);
				yield return new WaitForEndOfFrame();
			}
			// This snaps to the exact target, which may differ slightly from the last lerped
			// frame.
			coverProgression = progression;
		}

		void HandleDirectionArrows()
        {
			directionArrows.transform.position = Player.instance.transform.position;

			// The arrows' up axis is pointed from the player's position toward circleCenter.
			directionArrows.transform.up = circleCenter - (Vector2)directionArrows.position;
			var pos1 = CustomMath.NearestPointOnLine(nextPosition, transform.up, Player.instance.transform.position);
			var pos2 = Player.instance.transform.position;

			// Only the y difference decides the colour. If the projected point lies below the
			// player the arrows get c2, and otherwise they get c1.
			var pointIsBelow = (pos1 - pos2).y < 0;
			if (pointIsBelow)
            {
				SetArrowsShown(false);
			}
            else
            {
				SetArrowsShown(true);
			}
		}

		private void DamageEnemies()
        {
			// This skips destroyed and inactive enemies, and tests only each enemy's pivot
			// position against the collider.
			var hitEnemies = EnemyManager.instance.Enemies.FindAll(x => x != null && x.gameObject.activeInHierarchy && damageCollider.OverlapPoint(x.transform.position));
			foreach (var enemy in hitEnemies)
			{
				// The hit is reported as ShooterType.Ally. BattleRoyaleManager reads that value
				// from LastEnemyKiller to label a death as caused by the zone.
				enemy.GetComponent<Hittable>().OnHit(damageAmount, Vector2.zero, ShooterType.Ally);
			}
		}

        private void Update()
        {
			// While paused, the zone stops moving, the damage timer stops accumulating and the
			// arrows stop updating.
			if (InGameOptions.Paused) return;

            // This sets localPosition, so startPos and endPos are relative to the parent.
            transform.localPosition = Vector2.Lerp(startPos, endPos, coverProgression);

			damageTimer += Time.deltaTime;
			if (damageTimer > DAMAGE_FREQUENCY)
            {
				damageTimer = 0;

				if (damageCollider.OverlapPoint(Player.instance.transform.position))
                {
					AudioController.Instance.PlaySoundWithPitch("flesh_hit", CustomRandom.RandomBetween(0.7f, 1.2f), 0.2f);
					Player.instance.Hittable.OnHit(damageAmount, Vector2.zero, ShooterType.Enemy);
				}

				DamageEnemies();
            }

			HandleDirectionArrows();
		}
	}
}
