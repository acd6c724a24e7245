using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// The "mash Confirm" prompt over the player during a brawl. Hidden until Show; its renderers
	/// are switched, so the object stays active and keeps its instance.
	/// </summary>
	public class CombatUIButton : MonoBehaviour
	{
		public static CombatUIButton instance;

		private void Awake()
		{
			instance = this;
			SetVisible(false);
		}

		public void Show()
		{
			SetVisible(true);
		}

		public void Hide()
		{
			SetVisible(false);
		}

		private void SetVisible(bool visible)
		{
			foreach (Renderer rend in GetComponentsInChildren<Renderer>())
			{
				rend.enabled = visible;
			}
		}
	}
}
