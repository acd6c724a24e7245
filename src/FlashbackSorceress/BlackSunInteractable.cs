/*
 * A clickable black sun that glitches the screen and plays a rate-limited glitch sound on every
 * click. When Twitch messages are on, the first chat popup appears on the 11th click; the count
 * then resets and the threshold rises by 5, so the next popup needs 16 more clicks.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public class BlackSunInteractable : InteractableObject {
		int clickCount = 0;
		int clickThreshold = 10;

		public override void OnCursorSelectEnd() {
			BattleCameraController.instance.Effects.GlitchScreen(0.15f);
			AudioController.Instance.PlaySoundAtLimitedFrequency("glitch", 0.1f);

			if(BattleManager.instance.ShowTwitchMessages) {
				clickCount++;
				if (clickCount > clickThreshold) {
					TwitchChatDisplayer.instance.ShowTappingSun();

					clickCount = 0;
					clickThreshold += 5;
				}
			}
		}
	}
}
