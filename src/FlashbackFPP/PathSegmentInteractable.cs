/*
 * Makes drawn segments clickable at priority 10; while no drawing is in progress, clicking
 * destroys the segment's completed path tree.
 */
namespace FlashbackFPP
{
	public class PathSegmentInteractable : InteractableObject
	{
		public override int GetPriority()
		{
			return 10;
		}

		public override CursorType GetInteractionType()
		{
			if (!PathDrawer.Instance.IsDrawing)
			{
				return CursorType.PixelCancel;
			}

			return base.GetInteractionType();
		}

		public override void OnCursorSelectStart()
		{
			if (!PathDrawer.Instance.IsDrawing)
			{
				PathDrawer.Instance.DestroyPathHierarchy(GetComponentInParent<PathRenderer>());
			}
		}
	}
}
