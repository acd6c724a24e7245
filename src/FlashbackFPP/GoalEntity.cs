/*
 * Marks the goal reached when a collider carrying a PlatformerController enters its trigger.
 * CodePuzzleSequencer is told the scene is complete only on the first such entry.
 */
using UnityEngine;

namespace FlashbackFPP {
	public class GoalEntity : GameEntity {
		
		private bool reached;


		public bool Reached {
			get {
				return reached;
			}
		}

		private void OnReached() {
			if (!reached) {
				CodePuzzleSequencer.instance.OnSceneCompleted();
				reached = true;
			}
		}

		/// <summary>The platformer character touching the goal's trigger reaches it.</summary>
		private void OnTriggerEnter2D(Collider2D other) {
			if (other.GetComponent<FlashbackPlatformer.PlatformerController>() != null) {
				OnReached();
			}
		}
	}
}
