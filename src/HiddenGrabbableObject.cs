/*
 * Grabbable that can start hidden, with its sprite off and an optional hint object shown, and is
 * revealed when picked up.
 */
using UnityEngine;

public class HiddenGrabbableObject : GrabbableObject
{
	[Header("Hidden Item Params")]
	public bool hidden;

	[SerializeField]
	private GameObject hiddenHint;

	public override void Initialize()
	{
		// Applied before base.Initialize so the hidden state is set before a saved restore can
		// trigger pick up.
		SetHidden(hidden);
		base.Initialize();
	}

	protected override void OnPickedUp()
	{
		SetHidden(isHidden: false);
	}

	private void SetHidden(bool isHidden)
	{
		hidden = isHidden;
		sprite.enabled = !hidden;
		if (hiddenHint != null)
		{
			// The hint is visible exactly while the item is hidden.
			hiddenHint.SetActive(isHidden);
		}
	}
}
