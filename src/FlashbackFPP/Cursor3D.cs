using UnityEngine;

namespace FlashbackFPP
{
	/// <summary>
	/// Treats this object's world position as the 3D cursor point; each frame it casts a ray from
	/// the FPP camera through that point to find the hovered Interactable3D.
	/// </summary>
	public class Cursor3D : MonoBehaviour
	{
		public static Cursor3D instance;
		public VisibleCursor visibleCursor;
		
		private Interactable3D currentInteractable = null;
		public Interactable3D CurrentInteractable
		{
			get { return currentInteractable; }
		}
		
		void Awake()
		{
			// The last Awake wins, so only one Cursor3D should exist in a scene.
			instance = this;
		}

		// Use this for initialization
		void Start ()
		{
			visibleCursor.SetType(CursorType.Default);
		}

		public void SetEnabled(bool enabled)
		{
			// Disabling the component also stops Update, so no hover changes or clicks are
			// processed while hidden.
			this.enabled = enabled;
			
			if (enabled)
				visibleCursor.Show();
			else
				visibleCursor.Hide();
		}
		
		// Update is called once per frame
		void Update()
		{
			if(InGameOptions.Paused)
			{
				return;
			}

			if(InGameOptions.Paused)
			{
				return;
			}

			// Mouse cursor
			SetCurrentInteractable();
			
			// Change the cursor type
			if (currentInteractable != null)
				visibleCursor.SetType(currentInteractable.GetInteractionType());
			else
				visibleCursor.SetType(CursorType.Default);
			
			HandleClicks();
		}
		
		private void SetCurrentInteractable()
		{
			Vector3 source = FPPCameraController.instance.transform.position;
			// The ray direction runs from the camera to the cursor object, so the cursor must not
			// sit exactly at the camera position.
			Vector3 direction = transform.position - source;
			
			RaycastHit hit;
			Interactable3D newInteractable = null;
			
			// Create layermask from masks
			int layermask = CustomLayerMask.CreateLayerMask(true, new int[] { LayerMask.NameToLayer("OneWayPlatform")});
			
			// Check if there's an interactable under the cursor
			if (Physics.Raycast(source, direction, out hit, 1000f, layermask))
			{
				// Only the collider's own transform is checked, so an Interactable3D on a parent
				// object is not found.
				newInteractable = hit.transform.GetComponent<Interactable3D>();
				// Distance is measured from the camera to the interactable's pivot, not to the hit
				// point.
				if (newInteractable != null && Vector3.Distance(source, newInteractable.transform.position) > newInteractable.MaxInteractDistance)
					newInteractable = null;
			}
			
			// If we're pointing at a different interactable now, exit the old one and enter the new one
			if (newInteractable != currentInteractable)
			{
				// Exit is sent before enter so the old target can reset its state before the new
				// one reacts.
				if (currentInteractable != null)
					currentInteractable.OnCursorExit();
				if (newInteractable != null)
					newInteractable.OnCursorEnter();
			}
			
			// Get the current interactable
			this.currentInteractable = newInteractable;
		}
		
		private void HandleClicks()
		{
			// Handle mouse down and up events
			visibleCursor.SetMouseDown(Input.GetButton("Confirm"));
			
			// Press and release events
			if (currentInteractable != null)
			{
				// GetButtonDown takes precedence; a press and release in the same frame only
				// reports the start.
				if (Input.GetButtonDown("Confirm"))
					currentInteractable.OnCursorSelectStart();
				else if (Input.GetButtonUp("Confirm"))
					currentInteractable.OnCursorSelectEnd();
			}
		}
	}
}
