/*
 * Shows a draggable line handle that binds to a start node and hands the drag over to PathDrawer.
 * NodeManager calls Initialize from its Start. The node found there is used by the cursor
 * callbacks, which read its Occupied flag. The handle sprite is hidden while a path is drawn from
 * it and shown again through OnLineCancelled.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class HandleInteractable : InteractableObject
    {
        [SerializeField] private GameObject handle;

		private PuzzleNode node;
        private GameObject outlineEffect;

        private readonly Color EFFECT_RED_COLOR = new Color(0.678f, 0.161f, 0.227f);

        public PuzzleNode Node { get{return node; } }

        public void Initialize()
		{
			FindNode();
            SpawnOutlineEffect();
        }

		private void FindNode()
		{
			// Only a start node that is not also an end node, and lies closer than 0.5 units,
			// qualifies. The node is reparented but keeps its world position.
			node = NodeManager.Instance.GetNodeWithinRangeOfPoint(transform.position, 0.5f, true, false);
            node.transform.SetParent(transform);
        }

        private void SpawnOutlineEffect()
        {
            // The null check lets Initialize run again without spawning a second outline.
            if (outlineEffect == null)
            {
                outlineEffect = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackFPP/HandleOutlineEffect"));
                outlineEffect.transform.parent = handle.transform;
                outlineEffect.transform.localPosition = Vector2.zero;
                outlineEffect.transform.localRotation = Quaternion.identity;
                outlineEffect.transform.localScale = Vector2.one;

                // GetComponentsInParent includes this object, so a NodeBlocker on the handle
                // itself also turns the outline red.
                if (transform.GetComponentsInParent<NodeBlocker>().Length > 0)
                {
                    outlineEffect.GetComponent<SpriteRenderer>().color = EFFECT_RED_COLOR;
                }
            }
        }

        public override CursorType GetInteractionType()
        {
            // The hand cursor appears only while the node is free and no other path is being
            // drawn.
            if (!node.Occupied && !PathDrawer.Instance.IsDrawing)
                return CursorType.PixelHand;
            return CursorType.Default;
        }

        public override void OnCursorSelectStart()
        {
            // The handle sprite is hidden for the length of the drag. OnLineCancelled shows it
            // again if the line is dropped.
            if (!Node.Occupied)
            {
                PathDrawer.Instance.StartPathFromHandle(this);
                handle.SetActive(false);
            }
        }

        public void OnLineCancelled()
        {
            handle.SetActive(true);
        }
	}
}
