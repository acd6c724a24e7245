/*
 * Represents one node-wiring puzzle: it owns its NodeManager and PathDrawer and turns wires from
 * actions to entities into code instructions. NodesPanel calls Initialize once, OnOpen on each
 * showing, and IsCompleted with GetParsedInstructions when asked for a block's code. Each
 * instruction comes from an action handle wired to an entity, with the entity set here and the
 * verb and parameter filled in by the ActionBox.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
	public class NodesPuzzle : MonoBehaviour
	{
		[Header("References")]
		public Animation wipeAnimation;
		[SerializeField] private Animation closeButton;
		private NodeManager nodeManager;
		private PathDrawer pathDrawer;
		private List<ActionBox> actions;
		private List<EntityBox> entities;
		private bool initialized;

		[SerializeField] private bool allActionsMustBeConnected = true;
		[SerializeField] private bool allEntitiesMustBeConnected;
        [SerializeField] private bool blinkCloseButton;

		// Node Manager
		public NodeManager NodeManager { get { return nodeManager; } }
		// Path Drawer
		public PathDrawer PathDrawer { get { return pathDrawer; } }

        // Initialize
        public void Initialize()
		{
            // The guard lets NodesPanel call this more than once without finding references again.
            if (initialized) return;

			FindActionsAndEntities();
			// Inactive children are included because puzzles are often hidden when initialized.
			pathDrawer = GetComponentInChildren<PathDrawer>(true);
			nodeManager = GetComponentInChildren<NodeManager>(true);

            if (blinkCloseButton)
            {
                // With blinking on, the close button stays hidden until Update first finds at
                // least one instruction.
                closeButton.gameObject.SetActive(false);
            }

            initialized = true;
        }

        // When opening puzzle
        public void OnOpen()
        {
            wipeAnimation.Play();
            foreach (EntityBox e in entities)
            {
                e.UpdateEntityState();
            }
        }

        // If the puzzle is at a point able to be run
		public bool IsCompleted()
		{
            // A disabled check counts as passed. With the defaults, only every action needs a
            // connected handle and entities may stay unwired.
            return (!allEntitiesMustBeConnected || AllEntitiesConnected()) && (!allActionsMustBeConnected || AllActionsConnected());
		}

        // Get the code instructions for this puzzle
		public List<CodeInstruction> GetParsedInstructions()
		{
			List<CodeInstruction> instructions = new List<CodeInstruction>();
			// Instructions follow the order of actions, then of handles within each action. An
			// action with two wired handles gives two instructions, and unwired handles give none.
			foreach (ActionBox action in actions)
			{
				foreach (HandleInteractable handle in action.Handles)
				{
					EntityBox connectedEntity = pathDrawer.GetEntityConnectedToHandle(handle);
					if (connectedEntity != null)
					{
						CodeInstruction instruction = new CodeInstruction();

						instruction.entity = connectedEntity.entity;
						action.FillInCodeInstruction(ref instruction);
						instructions.Add(instruction);
					}
				}
			}
			return instructions;
		}

		private bool AllEntitiesConnected()
		{
			return entities.TrueForAll(x => pathDrawer.EntityIsConnected(x));
		}

		private bool AllActionsConnected()
		{
			// An action counts as connected when any one of its handles is connected.
			return actions.TrueForAll(a => a.Handles.Exists(h => pathDrawer.HandleIsConnected(h)));
		}

        private void Update()
        {
            if (InGameOptions.Paused) return;

            if (blinkCloseButton)
            {
                // Rebuilds the whole instruction list every frame just to test whether it is
                // empty.
                bool ready = GetParsedInstructions().Count > 0;
                if (ready && !closeButton.isPlaying)
                {
                    closeButton.gameObject.SetActive(true);
                    closeButton.Play();
                }
                else if (!ready && closeButton.isPlaying)
                {
                    // Stopping leaves the button visible; only the blinking halts.
                    closeButton.Stop();
                }
            }
        }

        private void FindActionsAndEntities()
        {
            actions = new List<ActionBox>(GetComponentsInChildren<ActionBox>(true));
            entities = new List<EntityBox>(GetComponentsInChildren<EntityBox>(true));
        }
	}
}
