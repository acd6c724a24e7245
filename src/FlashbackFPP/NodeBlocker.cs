/*
 * A puzzle obstacle that blocks a list of PuzzleNodes until every hook and handle under it is
 * satisfied. On Start it draws a line through the blocked nodes, blocks them and collects its
 * hooks and handles. Each Update it checks IsFullyConnected and unblocks or reblocks the nodes
 * only when that result changes. The eye sprites and pulses show the current state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class NodeBlocker : MonoBehaviour
    {
        [SerializeField]
        private List<AnimatingSprite> pulses = new List<AnimatingSprite>();

        public List<PuzzleNode> blockedNodes;

        [Header("References")]
        [SerializeField]
        private GameObject regularPupil;
        [SerializeField]
        private GameObject hookPupil;
        [SerializeField]
        private Sprite hookEyeSprite;
        [SerializeField]
        private GameObject closedEye;
        [SerializeField]
        private GameObject openEye;

        private List<EntityHook> hooks = new List<EntityHook>();
        private List<HandleInteractable> handles = new List<HandleInteractable>();

        private PathRenderer path;

        private void Start()
        {
            path = GetComponentInChildren<PathRenderer>();

            CreateBlockingPath();

            SetNodesBlocked(true);

            // Hooks and handles are gathered after the initial block. Because wasFullyConnected
            // starts false, if the puzzle is already satisfied, the first Update unblocks the
            // nodes.
            hooks = new List<EntityHook>(GetComponentsInChildren<EntityHook>());
            handles = new List<HandleInteractable>(GetComponentsInChildren<HandleInteractable>());

            ShowHookEye();
        }

        private void ShowHookEye()
        {
            // A blocker without handles uses the hook eye sprite and pupil.
            if(handles.Count == 0)
            {
                openEye.GetComponent<SpriteRenderer>().sprite = hookEyeSprite;
                regularPupil.SetActive(false);
                hookPupil.SetActive(true);
            }
        }

        private bool wasFullyConnected = false;

        private void Update()
        {
            if (InGameOptions.Paused)
                return;

            bool isFullyConnected = IsFullyConnected();

            if(isFullyConnected && !wasFullyConnected)
            {
                SetNodesBlocked(false);
            }
            else if(!isFullyConnected && wasFullyConnected)
            {
                SetNodesBlocked(true);
            }

            wasFullyConnected = isFullyConnected;
        }

        public bool IsFullyConnected()
        {
            // True when every hook's node is occupied and every handle's node has a path with a
            // completed child. With no hooks and no handles, both Exists calls are false, so this
            // is true.
            return !hooks.Exists(x => !x.Node.Occupied) 
                && !handles.Exists(x => x.Node.OccupyingPath == null || !x.Node.OccupyingPath.HasCompletedChild());
        }

        private void SetNodesBlocked(bool blocked)
        {
            // The open eye and the blocking line show while blocked, and the closed eye shows once
            // unblocked.
            closedEye.SetActive(!blocked);
            openEye.SetActive(blocked);
            path.gameObject.SetActive(blocked);

            foreach(PuzzleNode node in this.blockedNodes)
            {
                if (node != null)
                {
                    // Reblocking destroys any path already running through a blocked node.
                    if (blocked && node.Occupied)
                    {
                        PathDrawer.Instance.DestroyPathHierarchy(node.OccupyingPath.line);
                    }

                    // Passing null clears this blocker from the node.
                    node.SetNodeBlocker(blocked ? this : null);
                }
            }

            foreach(AnimatingSprite pulse in pulses)
            {
                if(blocked)
                {
                    pulse.StartAnimating();
                }
                else
                {
                    pulse.StopAnimating();
                }
            }
        }

        private void CreateBlockingPath()
        {
            List<Vector3> points = new List<Vector3>();

            // Null entries are skipped, and the points follow the list order.
            foreach (PuzzleNode node in this.blockedNodes)
            {
                if (node != null)
                {
                    points.Add(node.transform.position);
                }
            }

            path.CreateLine(points, false, Color.white);
        }
    }
}
