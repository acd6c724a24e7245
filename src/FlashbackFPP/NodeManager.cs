/*
 * Holds the puzzle nodes under one puzzle and answers distance queries about them. Awake gathers
 * the nodes before any Start runs. Start then initializes hooks and then handles, which query
 * through the static Instance. Instance follows NodesPanel's current puzzle, so it depends on
 * NodesPanel.instance and on that puzzle having been initialized.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
	public class NodeManager : MonoBehaviour
	{
		/// <summary>
		/// Filled once in Awake. Later child nodes are not added, and destroyed nodes stay as
		/// entries that Unity reports as null.
		/// </summary>
		private List<PuzzleNode> nodes;

        public static NodeManager Instance { get{return NodesPanel.instance.CurrentPuzzle.NodeManager; } }

        private void Awake()
		{
			FindNodes();
		}

		private void Start()
		{
			InitializeHooksAndHandles();
		}

		/// <summary>
		/// Returns the first node in list order whose distance is strictly below range, or null if
		/// none is.
		/// </summary>
		public PuzzleNode GetNodeWithinRangeOfPoint(Vector2 point, float range)
		{
			return nodes.Find(x => x != null && Vector2.Distance(x.transform.position, point) < range);
		}

        public PuzzleNode GetNodeWithinRangeOfPoint(Vector2 point, float range, bool startNode, bool endNode)
        {
            // Both flags must match exactly. For example, (true, false) matches a start node that
            // is not also an end node.
            return nodes.Find(x => x != null && Vector2.Distance(x.transform.position, point) < range && x.isStartNode == startNode && x.isEndNode == endNode);
        }

		private void FindNodes()
		{
			nodes = new List<PuzzleNode>(GetComponentsInChildren<PuzzleNode>());
		}

		private void InitializeHooksAndHandles()
		{
			foreach (EntityHook hook in GetComponentsInChildren<EntityHook>())
			{
				hook.Initialize();
			}
            foreach (HandleInteractable handle in GetComponentsInChildren<HandleInteractable>())
            {
                handle.Initialize();
            }
		}
	}
}
