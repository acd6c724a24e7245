/*
 * A clickable control with a Toggle, Increment or Decrement kind and an int; selecting it sends
 * OnParameterButton with itself up the hierarchy.
 */
namespace FlashbackFPP
{
	public class ParameterButton : InteractableObject
	{
		public enum Type
		{
			Toggle,
			Increment,
			Decrement
		}

		public Type buttonType;
		public int intValue;

		public override CursorType GetInteractionType()
		{
			return CursorType.PixelMouse;
		}

		public override void OnCursorSelectStart()
		{
			SendMessageUpwards("OnParameterButton", this);
		}
	}
}
