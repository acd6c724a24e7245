/*
 * Toggles a vertical squash through LerpScale on each SetScale call. By default the first call
 * sets height 1 and the next sets secondaryScale; reversedScale starts with secondaryScale.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class PlatformerBackgroundElement : MonoBehaviour
	{
		[SerializeField] private bool reversedScale;

        private void Start()
        {
            if (reversedScale)
            {
				scaledUp = true;
            }
        }

        [SerializeField] private float secondaryScale = 0.95f;

		private bool scaledUp = false;

		public void SetScale()
		{
			this.scaledUp = !scaledUp;
			this.GetComponent<LerpScale>().Scale = new Vector2(1f, (this.scaledUp ? 1f : this.secondaryScale));
		}
	}
}
