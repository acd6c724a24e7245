using UnityEngine;

namespace FlashbackFighter
{
	/// <summary>
	/// Handles the teleporter at the end of a scene.
	/// </summary>
	public class ExitTeleporter : MonoBehaviour
	{
		[HideInInspector]
		public bool muteAudio;

		[SerializeField]
		private ControlsHint controlsHint = null;

		/// <summary>
		/// Set only while a player collider is inside the trigger; input in Update is ignored
		/// unless this and player are both set.
		/// </summary>
		private bool occupied;
		/// <summary>
		/// Captured when the player steps on, so the left and right nudges in Update put the player
		/// back at the height they arrived at.
		/// </summary>
		private float originalPlayerY; //No need to track the x - just the y for bunny hop check
		private PlayerFighterController player;
		private System.Action teleportCallback;

		public void SetCallback(System.Action callback)
		{
			teleportCallback = callback;
		}

		/// <summary>
		/// The pad lands 4 units toward the centre from playerX: at x = -6 it lands at -2, at x = 5
		/// it lands at 1. At x = 0 it goes to -4.
		/// </summary>
		public void DropTeleporter(System.Action callback, float playerX)
		{
			//This should drop the teleporter on the opposite side of where the user enters, so they can't sit and wait
			//for the teleporter to reach them.
			if (playerX < 0) transform.position = new Vector2(playerX + 4, transform.position.y);
			else transform.position = new Vector2(playerX - 4, transform.position.y);

			teleportCallback = callback;
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Clears occupancy before deactivating so the hint, player locks and audio are released.
		/// Re-enables the component because a teleport disables it.
		/// </summary>
		public void Reset()
		{
			SetOccupied(false);
			enabled = true;
			gameObject.SetActive(false);
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			var player = col.GetComponent<PlayerFighterController>();

			if (player == null) return;

			this.player = player;
			SetOccupied(true);
		}

		/// <summary>
		/// Leaving does not clear player, so the unlock and animator reset in SetOccupied still
		/// reach the last fighter that stood here.
		/// </summary>
		private void OnTriggerExit2D(Collider2D col)
		{
			var player = col.GetComponent<PlayerFighterController>();

			if (player == null) return;

			SetOccupied(false);
		}

		/// <summary>
		/// Standing locks both movement directions and disables the fighter's own controller.
		/// Update then owns left, right and EnterDoor until the player steps off.
		/// </summary>
		private void SetOccupied(bool occupied)
		{
			this.occupied = occupied;
			if (controlsHint != null)
			{
				if (occupied)
				{
					controlsHint.Show();
					controlsHint.ShowEnabled();
				}
				else controlsHint.Hide();
			}

			if (player != null)
			{
				player.anim.SetBool("standing", occupied); //When occupied, stand!
				player.SetMovementLocked(occupied, occupied);
				player.enabled = !occupied;

				//Snap the player onto the teleporter at ground level
				if (occupied)
				{
					originalPlayerY = player.transform.position.y;
					// The y of -2.3 is the fixed ground height the player is snapped to, whatever
					// height they entered at.
					player.GetComponent<LerpPosition>().Position = new Vector2(transform.position.x, -2.3f);
				}
			}

			//Stop the teleporter sound if nobody is on it.
			GetComponent<AudioSource>().volume = occupied ? 1 : 0;
		}

		private void Update()
		{
			if (InGameOptions.Paused) return;

			if (player != null && occupied)
			{
				// A nudge of one unit lands the player just off the pad's centre, in the direction
				// pressed.
				if (Input.GetButtonDown("MoveLeft")) player.GetComponent<LerpPosition>().Position = new Vector2(transform.position.x - 1, originalPlayerY);
				if (Input.GetButtonDown("MoveRight")) player.GetComponent<LerpPosition>().Position = new Vector2(transform.position.x + 1, originalPlayerY);

				if (Input.GetButtonDown("EnterDoor"))
				{
					// Disabling first means a second EnterDoor press cannot run the callback
					// twice. Reset is what turns the pad back on.
					enabled = false;
					if (controlsHint != null) controlsHint.Hide();
					if (!muteAudio) AudioController.Instance.PlaySound("Teleporter_Use");
					if (teleportCallback != null) teleportCallback();
				}
			}
		}
	}
}
