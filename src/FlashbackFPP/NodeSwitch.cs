/*
 * Runs a two-way track switch. A hook node toggles which of two node lists is lit, with the other
 * drawn dimmed at half alpha. Awake registers the switch on every node in both lists and sets the
 * first state. Update polls the hook each frame and starts SwitchPathSequence when the node is
 * occupied. The sequence waits, removes the drawn path that occupied the hook and then flips the
 * paths. The switching flag keeps a second sequence from starting during the wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class NodeSwitch : MonoBehaviour
    {
        [Header("Colors")]
        public Color activeColor;
        public Color inactiveColor;

        /// <summary>
        /// Node paths
        /// </summary>
        public List<PuzzleNode> path1Nodes;
        public List<PuzzleNode> path2Nodes;

        [Header("References")]
        [SerializeField] private SpriteRenderer icon;
        [SerializeField] private SpriteRenderer switchSprite;

        /// <summary>
        /// Nodes currently part of the active path
        /// </summary>
        private List<PuzzleNode> activePath;

        /// <summary>
        /// Other references
        /// </summary>
        private EntityHook hook;

        /// <summary>
        /// Other flags
        /// </summary>
        private bool switching;

        public List<PuzzleNode> ActivePath { get { return activePath; } }
        /// <summary>
        /// activePath holds the list that SwitchPath just dimmed, so this is true while path 2 is
        /// lit.
        /// </summary>
        public bool ActivePathIsPath1 { get { return activePath == path1Nodes; } }

        private void Awake()
        {
            hook = GetComponentInChildren<EntityHook>();

            // SwitchPath(true) below opens and lights path 1, then sets activePath to path2Nodes.
            activePath = path1Nodes;
            foreach (PuzzleNode n in path1Nodes)
            {
                n.Switch = this;
            }
            foreach (PuzzleNode n in path2Nodes)
            {
                n.Switch = this;
            }
            SwitchPath(true);
        }

        private void Update()
        {
            if (InGameOptions.Paused) return;

            // The switching flag makes every frame during the wait skip starting a new coroutine.
            if (Connected() && !switching)
            {
                StartCoroutine(SwitchPathSequence());
            }
        }

        private IEnumerator SwitchPathSequence()
        {
            switching = true;

            bool path1Active = (activePath == path1Nodes);
            // The lever is drawn flipped when the old activePath was path 1, which is the state
            // just before path 1 is lit.
            switchSprite.flipY = path1Active;

            AudioController.Instance.PlaySound("Gun_Click");
            // This evaluates to a 0.5 second wait in scaled time.
            yield return new WaitForSeconds(0.25f / 0.5f);

            DisconnectDrawnPath();

            SwitchPath(path1Active);
            FPPCodeCameraController.instance.ShakeCamera(0.025f, 0.05f, float.MaxValue, 0.2f);
            AudioController.Instance.PlaySound("heavy_tap");

            switching = false;
        }

        /// <summary>
        /// path1Active names the route now open: true lights path 1 and dims path 2, the nodes
        /// following activePath as it was, and then leaves activePath on path2Nodes.
        /// </summary>
        private void SwitchPath(bool path1Active)
        {
            // The icon is mirrored whenever path 2 is the one being lit.
            icon.flipX = !path1Active;

            foreach (PuzzleNode n in path1Nodes)
            {
                n.OnNodeSwitchSwitched();
                // The dimmed colour keeps the RGB of inactiveColor but forces the alpha to 0.5.
                Color c = path1Active ? activeColor : new Color(inactiveColor.r, inactiveColor.g, inactiveColor.b, 0.5f);
                SetConnectedPathColor(path1Nodes, n, c);
            }
            foreach (PuzzleNode n in path2Nodes) 
            {
                n.OnNodeSwitchSwitched();
                Color c = !path1Active ? activeColor : new Color(inactiveColor.r, inactiveColor.g, inactiveColor.b, 0.5f);
                SetConnectedPathColor(path2Nodes, n, c);
            }

            activePath = path1Active ? path2Nodes : path1Nodes;
        }

        /// <summary>
        /// Recolours only the lines of the node that also appear on a neighbour in the same list. A
        /// line leading to a node outside that list keeps its current colour.
        /// </summary>
        private void SetConnectedPathColor(List<PuzzleNode> path, PuzzleNode node, Color c)
        {
            foreach (LineRenderer line in node.connectedPaths)
            {
                bool onPath = node.connectedNodes.Exists(x => path.Contains(x) && x.connectedPaths.Contains(line));
                if (onPath) line.startColor = line.endColor = c;
            }
        }

        private void DisconnectDrawnPath()
        {
            if (hook.Node.OccupyingPath != null)
            {
                PathDrawer.Path path = hook.Node.OccupyingPath;
                // If more than one completed path in the hierarchy remains, only this path's line
                // is removed. Otherwise the whole hierarchy is removed.
                bool forkedPath = (path.GetHierarchy().FindAll(x => x.completed)).Count > 1;

                if (forkedPath)
                {
                    PathDrawer.Instance.DestroyPath(path.line);
                }
                else
                {
                    PathDrawer.Instance.DestroyPathHierarchy(path.line, false);
                }
            }
        }

        /// <summary>
        /// Returns false while the hook or its node is missing, so a switch without a hooked node
        /// never triggers.
        /// </summary>
        private bool Connected()
        {
            if (hook != null && hook.Node != null)
                return hook.Node.Occupied;

            return false;
        }
    }
}
