/*
 * Rotates a group of nodes a quarter turn while keeping the puzzle graph consistent, matching
 * state by position rather than by node. Before the turn, each node's links, path and blocker are
 * stored under its world position. After the turn, each node takes whatever was stored at its new
 * position. Placeholder nodes only seed states for their positions in Awake and are then removed,
 * so a real node turning onto a placeholder spot takes that spot's recorded links.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class NodeTurnstile : MonoBehaviour
    {
        private List<PuzzleNode> nodes = new List<PuzzleNode>();
        private List<NodeState> nodeStates = new List<NodeState>();

        private void Awake()
        {
            nodes = new List<PuzzleNode>(GetComponentsInChildren<PuzzleNode>());

            // Placeholders are found by a case-insensitive "placeholder" in the object name.
            List<PuzzleNode> placeholderNodes = nodes.FindAll(x => x.name.ToLower().Contains("placeholder"));

            foreach (PuzzleNode n in placeholderNodes)
            {
                UpdateStateForNode(n);
            }

            foreach (PuzzleNode n in placeholderNodes)
            {
                foreach (PuzzleNode c in n.connectedNodes)
                {
                    // Neighbours drop their links to each placeholder before it is destroyed, so
                    // no live node keeps a reference to a destroyed one.
                    c.connectedNodes.Remove(n);
                }
                Destroy(n.gameObject);
            }

            nodes.RemoveAll(x => placeholderNodes.Contains(x));
        }

        private void Rotate()
        {
            // Every node is snapshotted and detached before the transform turns, because
            // GetNodeState reads world positions.
            UpdateNodeStates();

            // Turns by -90 degrees about z, which is a clockwise quarter turn when viewed down the
            // z axis.
            transform.localRotation = Quaternion.Euler(0.0f, 0.0f, transform.localRotation.eulerAngles.z - 90.0f);

            RestoreNodeStates(nodeStates);

            // Child nodes are reset to world identity rotation so that their sprites stay upright
            // after the turn.
            foreach (PuzzleNode n in nodes)
            {
                n.transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// A state is looked up by position, and one is created if missing. Its position never
        /// changes later, so states work as fixed slots. The node is also removed from its path and
        /// blocker lists, which RestoreNodeStates fills again.
        /// </summary>
        private NodeState UpdateStateForNode(PuzzleNode node)
        {
            NodeState state = GetNodeState(node);

            if (state == null)
            {
                // Create a new node state
                state = new NodeState();
                state.position = node.transform.position;
                nodeStates.Add(state);
            }

            state.connectedNodes = new List<PuzzleNode>(node.connectedNodes);
            state.occupyingPath = node.OccupyingPath;
            state.blocker = node.OccupyingBlocker;

            if (node.OccupyingPath != null)
            {
                node.OccupyingPath.nodes.Remove(node);
            }
            if (node.OccupyingBlocker != null)
            {
                node.OccupyingBlocker.blockedNodes.Remove(node);
            }

            return state;
        }

        private void UpdateNodeStates()
        {
            // All snapshots are taken before any unlinking. If links were removed earlier, later
            // snapshots would lose the connections between turnstile nodes.
            foreach (PuzzleNode n in nodes)
            {
                UpdateStateForNode(n);
            }
            foreach (PuzzleNode n in nodes)
            {
                foreach (PuzzleNode c in n.connectedNodes)
                {
                    c.connectedNodes.Remove(n);
                }
            }
        }

        /// <summary>
        /// The states parameter is not read; lookups go through nodeStates.
        /// </summary>
        private void RestoreNodeStates(List<NodeState> states)
        {
            foreach (PuzzleNode n in nodes)
            {
                NodeState state = GetNodeState(n);
                if (state != null)
                {
                    n.connectedNodes = new List<PuzzleNode>(state.connectedNodes);
                    n.OccupyNodeWithPath(state.occupyingPath, false);
                    // The blocker is reattached only if it is not yet fully connected; otherwise
                    // the node is left unblocked.
                    if (state.blocker != null && !state.blocker.IsFullyConnected())
                    {
                        n.SetNodeBlocker(state.blocker);
                    }
                    else
                    {
                        n.SetNodeBlocker(null);
                    }

                    // Links are made two-way again, and Contains stops duplicates when both ends
                    // are turnstile nodes.
                    foreach (PuzzleNode c in n.connectedNodes)
                    {
                        if (!c.connectedNodes.Contains(n))
                            c.connectedNodes.Add(n);
                    }

                    if (n.OccupyingPath != null)
                    {
                        n.OccupyingPath.nodes.Add(n);
                    }
                    if (n.OccupyingBlocker != null)
                    {
                        n.OccupyingBlocker.blockedNodes.Add(n);
                    }
                }
                else
                {
                    // A node with no recorded slot at its new position is fully cleared.
                    n.connectedNodes = new List<PuzzleNode>();
                    n.OccupyNodeWithPath(null, false);
                    n.SetNodeBlocker(null);
                }
            }
        }

        private NodeState GetNodeState(PuzzleNode node)
        {
            // Positions within 0.1 units count as the same slot, which absorbs float drift from
            // the rotation.
            return nodeStates.Find(x => Vector2.Distance(x.position, node.transform.position) < 0.1f);
        }

        private class NodeState
        {
            public Vector2 position;
            public List<PuzzleNode> connectedNodes;
            public PathDrawer.Path occupyingPath;
            public NodeBlocker blocker;
        }
    }
}
