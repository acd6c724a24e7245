/*
 * Plays the high or low pie toss and tracks whether the pie can be caught right now; when the
 * catch window closes uncaught, a waste is counted half a second later.
 */
using UnityEngine;

namespace FlashbackFighter
{
	public class CookingThrownPie : MonoBehaviour
	{
		[HideInInspector] public FighterController.StrikeType throwType;
		[HideInInspector] public bool catchable;
		[SerializeField] private Animation pieAnim;

		private int throwCount;

		public void Throw(bool highThrow)
		{
			// High throws play the swish at pitch 1.5 and low ones at 0.75, so the two can be told
			// apart by ear.
			AudioController.Instance.PlaySoundWithPitch("swish", highThrow ? 1.5f : 0.75f, 1.5f);
			throwType = highThrow ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
			pieAnim.Play("pie_thrown_" + (highThrow ? "high" : "low"));
			throwCount++;
		}

		public void Catch()
		{
			pieAnim.Stop();
			pieAnim.GetComponent<SpriteRenderer>().enabled = false;
			catchable = false;
		}

		private void AllowCatch()
		{
			catchable = true;
		}

		private void StopAllowCatch()
		{
			catchable = false;
			CustomCoroutine.WaitThenExecute(0.5f, CookingScoreboard.instance.IncrementWaste);
			AudioController.Instance.PlaySound("Pie_Fall");
		}
	}
}
