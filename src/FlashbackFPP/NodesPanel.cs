/*
 * Manages which nodes puzzle belongs to which code block, and moves the camera and cursor to show
 * it. Each block is bound to a puzzle either by a serialized pair or, on first opening, by taking
 * the next puzzle from orderedPuzzles. The binding then stays for good. Awake sets the static
 * instance and initializes every puzzle. ShowPuzzleForBlock and OnInteractedCloseButton move the
 * view in and out. GetInstructionsForBlock gives a block its parsed instructions only when its
 * puzzle is complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class NodesPanel : MonoBehaviour
    {
        public static NodesPanel instance;

        /// <summary>
        /// Serialized pairs are bound from the start, and pairs made at run time are appended here.
        /// </summary>
        [SerializeField] private List<PuzzleBlockPair> puzzleBlockPairs = new List<PuzzleBlockPair>();

        /// <summary>
        /// Works as a queue of unbound puzzles: the head is taken and bound to each new block.
        /// </summary>
        [SerializeField] private List<NodesPuzzle> orderedPuzzles = new List<NodesPuzzle>();

        // The current puzzle being presented
        [SerializeField] private NodesPuzzle currentPuzzle;

        // If puzzles are currently allowed to be opened
        private bool puzzlesAllowed = true;

        // If this panel is currently active
        private bool active;

        public bool PuzzlesAllowed { get { return puzzlesAllowed; } set { puzzlesAllowed = value; } }
        public bool Active { get { return active; } }
        public CodeBlock CurrentBlock { get { return (currentPuzzle != null) ? GetBlockForPuzzle(currentPuzzle) : null; } }
        public NodesPuzzle CurrentPuzzle { get { return currentPuzzle; } }

        private void Awake()
        {
            instance = this;

            // Returns the first NodesPuzzle found in this object or its active children, so
            // NodeManager.Instance works before any puzzle is opened.
            currentPuzzle = GetComponentInChildren<NodesPuzzle>();

            foreach (PuzzleBlockPair pair in puzzleBlockPairs)
            {
                // Pre-paired puzzles are hidden after initializing; queued puzzles are initialized
                // but keep their current active state.
                pair.puzzle.Initialize();
                pair.puzzle.gameObject.SetActive(false);
            }

            foreach (NodesPuzzle p in orderedPuzzles)
            {
                p.Initialize();
            }
        }

        public void ShowPuzzleForBlock(CodeBlock block)
        {
            NodesPuzzle puzzle = GetPuzzleForBlock(block);
            if (puzzle == null)
            {
                // For example, with orderedPuzzles [P1, P2], block A gets P1 and block B then gets
                // P2, while A opening again finds P1 through its pair. Once the queue is empty,
                // any new block returns without showing anything.
                if (orderedPuzzles.Count > 0)
                {
                    puzzle = orderedPuzzles[0];
                    puzzleBlockPairs.Add(new PuzzleBlockPair(puzzle, block));
                    orderedPuzzles.RemoveAt(0);
                }
            }
            
            if (puzzle == null)
            {
                return;
            }

            SetViewingPanel(true);
            puzzle.gameObject.SetActive(true);
            puzzle.OnOpen();

            currentPuzzle = puzzle;
        }

        public List<CodeInstruction> GetInstructionsForBlock(CodeBlock block)
        {
            NodesPuzzle puzzle = GetPuzzleForBlock(block);
            if (puzzle != null && puzzle.IsCompleted())
            {
                return puzzle.GetParsedInstructions();
            }
            else
            {
                // An unbound or incomplete puzzle yields an empty list rather than null.
                return new List<CodeInstruction>();
            }
        }

        private NodesPuzzle GetPuzzleForBlock(CodeBlock block)
        {
            PuzzleBlockPair pair = puzzleBlockPairs.Find(x => x.block == block);
            return (pair != null) ? pair.puzzle : null;
        }

        private CodeBlock GetBlockForPuzzle(NodesPuzzle puzzle)
        {
            PuzzleBlockPair pair = puzzleBlockPairs.Find(x => x.puzzle == puzzle);
            return (pair != null) ? pair.block : null;
        }

        private void SetViewingPanel(bool viewing)
        {
            Vector2 localPos = transform.localPosition;

            active = viewing;
            // While viewing, the camera sits at the parent position plus this panel's local
            // offset. On close it returns to the parent position. It is always held at z -10.
            FPPCodeCameraController.instance.transform.position = transform.parent.position + (Vector3)(localPos * (viewing ? 1 : 0)) + new Vector3(0, 0, -10);
            // The cursor is shifted by the same offset, forward on open and back on close, so the
            // two calls must alternate to cancel out.
            Cursor.instance.AdjustCursorPos(localPos * (viewing ? 1 : -1));
        }

        private void OnInteractedCloseButton()
        {
            AudioController.Instance.PlaySound("FPP_Programming_UI_Click");
            SetViewingPanel(false);
            // Hides whichever puzzle was last opened; currentPuzzle itself is kept.
            currentPuzzle.gameObject.SetActive(false);
        }

        [Serializable]
        public class PuzzleBlockPair
        {
            public NodesPuzzle puzzle;
            public CodeBlock block;

            public PuzzleBlockPair(NodesPuzzle puzzle, CodeBlock block)
            {
                this.puzzle = puzzle;
                this.block = block;
            }
        }
    }
}
