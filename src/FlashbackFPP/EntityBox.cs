/*
 * Shows one code entity in a puzzle and greys it out when the matching game entity is inactive.
 * NodesPuzzle.OnOpen calls UpdateEntityState each time the puzzle opens. Only the switch to the
 * inactive look is handled; nothing here restores the active look.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class EntityBox : MonoBehaviour
	{
		[Header("Code Info")]
		public CodeEntity entity;

        [Header("Visual")]
        [SerializeField] private Sprite inactiveFrame;
        [SerializeField] private Sprite inactiveIcon;

		/// <summary>
		/// Does nothing when no GamePanel exists or no entity matches the id.
		/// </summary>
		public void UpdateEntityState()
		{
			if (GamePanel.instance != null)
			{
				GameEntity e = GamePanel.instance.GetEntity(entity.id);
				if (e != null && e.Inactive)
				{
					SetInactive();
				}
			}
		}

		private void SetInactive()
		{
			transform.Find("Frame").GetComponent<AnimatingSprite>().enabled = false;
			transform.Find("Frame").GetComponent<SpriteRenderer>().sprite = inactiveFrame;
			transform.Find("Icon").GetComponent<SpriteRenderer>().sprite = inactiveIcon;
			// Every child sprite except those named "Icon" and "back" is tinted to 60% grey, so
			// the swapped icon keeps its own colours.
			foreach (SpriteRenderer rend in GetComponentsInChildren<SpriteRenderer>())
			{
				if (rend.name != "Icon" && rend.name != "back") rend.color = new Color(0.6f, 0.6f, 0.6f);
			}
		}
	}
}
