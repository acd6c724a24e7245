/*
 * Shows speech bubbles above a character in the overworld. Before each message it makes sure the
 * face and mouth parts are found, and each bubble is built from one of two prefabs, placed above
 * the character and wired to the base dialogue events.
 */
using UnityEngine;

namespace FlashbackSorceress
{
	public class OverworldDialogue : FlashbackDialogue
	{
		[SerializeField] private bool topUILayer;

		[HeaderAttribute("Overworld")]
		public Vector2 headOffset = new Vector2(1, 1);

		[SerializeField] private bool isSign;

		private const string PREFAB_PATH = "Prefabs/Dialogue/PixelDialogueBubble";
		private const string SIGN_PREFAB_PATH = "Prefabs/Dialogue/SignDialogueBubble";

		public override void SpeakMessage(string message)
		{
            // If either part is missing, both are searched for again in the children before the
            // base class speaks.
            if(face == null || mouth == null)
            {
				RefindReferences();

			}
			base.SpeakMessage(message);
		}

		protected override DialogueBubble InstantiateBubble()
		{
			GameObject bubbleObject = Instantiate(Resources.Load(isSign ? SIGN_PREFAB_PATH : PREFAB_PATH) as GameObject);
			DialogueBubble bubble = bubbleObject.GetComponent<DialogueBubble>();

			if (topUILayer)
            {
				Renderer[] renderers = bubbleObject.GetComponentsInChildren<Renderer>();
				foreach(Renderer r in renderers)
                {
					r.sortingLayerName = "TopUI";
                }
            }

			// The bubble sits at headOffset from the character, so with the default (1, 1) a
			// character at (4, 2) gets its bubble at (5, 3). When a camera controller exists, the
			// bubble also gets the character's own position and both cameras.
			bubble.SetPosition((Vector2)transform.position + headOffset);
			if (OverworldCameraController.instance)
            {
				bubble.SetVisiblePosition(OverworldCameraController.instance, OverworldCameraController.instance.UICamera, (Vector2)transform.position);
            }

			AssignBubbleEvents(bubble);

			return bubble;
		}

		public void RefindReferences()
        {
			face = GetComponentInChildren<CharacterFace>();
			mouth = GetComponentInChildren<CharacterMouth>();
			if (mouth != null)
            {
				mouth.CloseMouth();
            }
        }
	}
}
