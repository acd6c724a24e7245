/*
 * Runs drag-and-drop of code blocks into code slots. A selected block follows the cursor each
 * frame, and on release it snaps into the first active empty slot whose collider bounds overlap
 * it. Blocks and slots are gathered once in Awake from this object's children, active or not.
 * SetSlotModeActive leaves exactly one slot mode enabled. Only one block is carried at a time,
 * held in currentBlock from OnCodeBlockSelected until OnCodeBlockReleased.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackFPP
{
	public class CodeBlocksManager : MonoBehaviour
	{
		const float HEIGHT = 0.5f;

		public static CodeBlocksManager instance;

		[SerializeField] List<GameObject> slotModes;

		public List<CodeSlot> Slots { get { return slots; } }

		List<CodeBlock> blocks;
		List<CodeSlot> slots;

		CodeBlock currentBlock;

		public bool AllBlocksCompleted 
		{ 
			get 
			{ 
				return blocks.TrueForAll(x => x.Completed);
			} 
		}

		public bool AllSlotsFilled
		{ 
			get 
			{ 
				// Slots in inactive modes are skipped, so a hidden mode's empty slots don't count.
				return !slots.Exists(x=>x.gameObject.activeInHierarchy && x.Block == null);
			} 
		}

		void Awake()
		{
			instance = this;

			// Every mode is enabled first so the slots under it run Awake before all but the first
			// are switched off.
			foreach (GameObject mode in slotModes)
			{
				mode.SetActive(true);
			}

			FindBlocksAndSlots();

			if (slotModes.Count > 0)
			{
				SetSlotModeActive(0);
			}
		}

		void Update()
		{
			if (InGameOptions.Paused)
				return;

			if (currentBlock != null)
			{
				currentBlock.transform.position = Cursor.instance.transform.position;
				if (GamePanel.instance != null)
				{
					// Keeps the block's top edge HEIGHT below the panel edge: with Edge 4 and
					// panelEdgeBuffer 0.3, y is capped at 3.2.
					if (currentBlock.transform.position.y+currentBlock.panelEdgeBuffer > GamePanel.instance.Edge - HEIGHT)
					{
						currentBlock.transform.position = new Vector2(currentBlock.transform.position.x, GamePanel.instance.Edge - HEIGHT - currentBlock.panelEdgeBuffer);
					}

					// Once the game panel is running again, a block that can't move then is
					// dropped where it is.
					if (!GamePanel.instance.Paused && !currentBlock.canMoveWhilePaused)
					{
						OnCodeBlockReleased(currentBlock);
					}
				}
			}
		}

		public void DisableAllBlocksAndSlots()
		{
			foreach (CodeBlock block in blocks)
			{
				block.GetComponent<BoxCollider2D>().enabled = false;
				block.OnCursorExit(false);
			}

			foreach (CodeSlot slot in slots)
			{
				slot.GetComponent<BoxCollider2D>().enabled = false;
			}
		}

		public void SetSlotModeActive(int modeIndex)
		{
			foreach (CodeSlot slot in slots)
			{
				slot.StopAnimation();
			}

			foreach (GameObject mode in slotModes)
			{
				mode.SetActive(false);
			}

			slotModes[modeIndex].SetActive(true);
		}

		public void OnCodeBlockSelected(CodeBlock block)
		{
			if (currentBlock == null)
			{
				currentBlock = block;

				if (block.Slot != null)
				{
					block.transform.SetParent(transform);
					block.Slot.Clear();

					CodePanel.instance.OnBlockRemoved();
					if (GamePanel.instance != null)
					{
						GamePanel.instance.OnBlockRemoved();
					}
				}
			}
		}

		public void OnCodeBlockReleased(CodeBlock block)
		{
			block.ReleaseBlock();

			CodeSlot overlappingSlot = GetOverlappingSlot(block);
			// An occupied slot rejects the block, which then stays where it was released with no
			// slot.
			if (overlappingSlot != null && overlappingSlot.Block == null)
			{
				block.transform.position = overlappingSlot.transform.position;
				block.transform.SetParent(overlappingSlot.transform);

				overlappingSlot.Occupy(block);

				if (GamePanel.instance != null)
				{
					GamePanel.instance.OnBlockPlaced();
				}
			}

			currentBlock = null;
		}

		CodeSlot GetOverlappingSlot(CodeBlock block)
		{
			// List order decides between several overlapping slots, and the bounds compared are
			// axis-aligned boxes.
			return slots.Find(x=>x.gameObject.activeInHierarchy && x.GetComponent<Collider2D>().bounds.Intersects(block.GetComponent<Collider2D>().bounds));
		}

		void FindBlocksAndSlots()
		{
			blocks = new List<CodeBlock>(GetComponentsInChildren<CodeBlock>(true));
			slots = new List<CodeSlot>(GetComponentsInChildren<CodeSlot>(true));
		}

	}
}
