/*
 * Keypad button that plays a click and passes its buttonIndex to the electronic lock.
 */
using UnityEngine;

public class LockButtonInteractable : EnvironmentInteractable {

	[SerializeField] private ElectronicLock electronicLock;
	[SerializeField] private int buttonIndex;

	public override void OnCursorSelectEnd()
	{
		AudioController.Instance.PlayRandomSound("Breaker_Flip");
		electronicLock.PressButton(buttonIndex);
	}
}
