/*
 * Switches a splitter node between its free and occupied looks. When it becomes occupied it also
 * plays its animation, a sound, a fresh camera shake and the current puzzle's split wipe.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class NodeSplitter : MonoBehaviour
	{
		[SerializeField] private Color occupiedColor;
		[SerializeField] private SpriteRenderer backSprite;
        [SerializeField] private GameObject occupiedIcon;
        [SerializeField] private GameObject unoccupiedIcon;

        public void SetOccupied(bool occupied)
        {
            backSprite.color = (occupied ? occupiedColor : Color.white);
            occupiedIcon.SetActive(occupied);
            unoccupiedIcon.SetActive(!occupied);

            // Only occupying plays the effects. Freeing resets just the colour and icons.
            if (occupied)
            {
                GetComponent<Animation>().Play();
                AudioController.Instance.PlaySound("glitch");
                // The running shake is stopped first so that this stronger shake replaces it
                // instead of overlapping it.
                FPPCodeCameraController.instance.StopCameraShake();
                FPPCodeCameraController.instance.ShakeCamera(0.04f, 0.075f, float.MaxValue, 0.3f);
                NodesPanel.instance.CurrentPuzzle.wipeAnimation.Play("split_wipe");
            }
        }
	}
}
