/*
 * Carries the player by raft from this dock to a linked destination dock. Entering the trigger
 * while holding an item named like coinItem starts a coroutine. It fades to black, parents the
 * player to the raft and slides the raft toward the destination in fixed steps. It then unparents
 * the player at the destination's board position and fades back in. Player movement stays off and
 * the player's collider stays a trigger for the whole trip.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress
{
	public class OverworldDockVolume : MonoBehaviour
	{
		[SerializeField] private ItemData coinItem;
		[SerializeField] private OverworldDockVolume destinationDock;
		[SerializeField] private Transform boardPosition;

		[SerializeField] private GameObject raft;
		[SerializeField] private Transform raftStandPosition;

		[SerializeField] private bool islandDock = false;

		public Vector2 BoardPosition
        {
			get
            {
				return boardPosition.position;
            }
        }

		private void OnTriggerEnter2D(Collider2D other)
		{
			// The coin is matched by asset name, not by reference, and is only looked up here, not
			// removed.
			ItemData coin = GameData.SorceressData.Inventory.Find(x => x.name == coinItem.name);
			if(coin != null && other.GetComponent<OverworldPlayerController>())
            {
				StartCoroutine(RaftSequence());
            }
		}

		private IEnumerator RaftSequence()
        {
			OverworldPlayerController.instance.movementEnabled = false;
			OverworldPlayerController.instance.GetComponent<OverworldMovement>().Dismount();

			/// Initial transition start
			OverworldCameraController.instance.Effects.FadeOut(Color.black, 1.0f);
			/// Initial transition end
			yield return new WaitForSeconds(0.5f);
			/// Enable ship
			raft.SetActive(true);
			Collider2D playerCollider = OverworldPlayerController.instance.GetComponent<Collider2D>();
			// As a trigger, the player's collider produces no physical collisions while it rides
			// the raft.
			playerCollider.isTrigger = true;
			Vector2 moveDirection = (destinationDock.transform.position - transform.position).normalized;
			raft.transform.position = transform.position + Vector3.down * 0.5f;
			// Flipping the x scale faces the raft left when the destination lies left of this
			// dock.
			raft.transform.localScale = new Vector2(moveDirection.x > 0 ? 1 : -1, 1);
			/// Put player on ship
			OverworldPlayerController.instance.transform.parent = raftStandPosition.transform;
			OverworldPlayerController.instance.transform.localPosition = Vector2.zero;
			AudioController.Instance.PlaySound("Cape_Unfurl");

			/// Move towards destination
			OverworldCameraController.instance.Effects.FadeIn(Color.black, 1.0f, false);
			yield return new WaitForSeconds(0.5f);
			while(!CustomMath.PassedTargetPoint(raft.transform.position, moveDirection, destinationDock.transform.position, false, false))
            {
				// Speed is 2.5 units per second heading right and 5 heading left; at a 0.02 s
				// fixed step that is 0.05 or 0.1 units per step.
				raft.transform.position += (Time.fixedDeltaTime * (moveDirection.x > 0 ? 2.5f : 5.0f)) * (Vector3)moveDirection;
				yield return new WaitForFixedUpdate();
            }
			/// Arrive
			yield return new WaitForSeconds(0.25f);
			/// Exit ship
			OverworldCameraController.instance.Effects.FadeOut(Color.black, 1.0f);
			yield return new WaitForSeconds(0.5f);
			OverworldPlayerController.instance.transform.parent = null;
			// The player lands at the destination dock's boardPosition, not where the raft
			// stopped, so that dock needs its boardPosition set.
			OverworldPlayerController.instance.transform.position = destinationDock.BoardPosition;
			OverworldPlayerController.instance.movementEnabled = true;
			playerCollider.isTrigger = false;

			raft.SetActive(false);

			AudioController.Instance.PlaySound("Cape_Unfurl");
			OverworldCameraController.instance.Effects.FadeIn(Color.black, 1.0f, false);
			AudioController.Instance.CrossFadeLoop(islandDock ? "sorceress_overworld_1" : "ocean_ambience", islandDock ? 1.0f : 0.5f, 5.0f, 1.0f, 0.0f);
		}
	}
}
