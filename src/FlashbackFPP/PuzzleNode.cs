/*
 * Models one node of a path puzzle graph. It tracks whether a drawn path or a blocker sits on it
 * and whether a switch has left it off the active route, then repaints its sprite after each
 * change. Neighbours in connectedNodes are deduplicated on Awake. Splitter nodes use neighbour
 * positions to tell their entry from their exits.
 */
using Framework.Managers;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace FlashbackFPP
{
public class PuzzleNode : InteractableObject
{
	[Header("References")]
	[SerializeField] private Sprite defaultSprite;
	[SerializeField] private Sprite blockedSprite;
	[SerializeField] private Sprite inactiveSprite;
	[SerializeField] private Color blockedColor;

	[Header("Node Params")]
	[Space]
	public bool isEndNode;
	public bool isStartNode;
	public bool isSplitterNode;
	public bool splitterFlipX;
	public bool splitterFlipY;
	
	[Space]
	public List<PuzzleNode> connectedNodes;
	public List<LineRenderer> connectedPaths;

	private PathDrawer.Path occupyingPath;
	private NodeBlocker occupyingBlocker;
	public bool Occupied => occupyingPath != null;
	public PathDrawer.Path OccupyingPath => occupyingPath;
	/// <summary>
	/// A node counts as blocked either when a blocker sits on it or when it lies off its switch's
	/// active path.
	/// </summary>
	public bool Blocked => occupyingBlocker != null || inactive;
	public NodeBlocker OccupyingBlocker => occupyingBlocker;

	private const int DEFAULT_SORT_ORDER = -4;
	
	private NodeSwitch nodeSwitch;
	private bool inactive;

	public NodeSwitch Switch
	{
		get { return nodeSwitch; }
		set { nodeSwitch = value; UpdateAppearance(); }
	}
	
	/// <summary>
	/// Shared by all nodes and loaded from Resources by the first node to wake.
	/// </summary>
	private static Material defaultMat;
	private static Material colorOverlayMat;
	
	private void Awake()
	{
		if (defaultMat == null)
		{
			defaultMat = Resources.Load<Material>("Art/Materials/sprite_light");
		}
		
		if (colorOverlayMat == null)
		{
			colorOverlayMat = Resources.Load<Material>("Art/Materials/color_overlay");
		}
		
		ClearDuplicateConnectedNodes();
		UpdateAppearance();
	}

	public void ClearDuplicateConnectedNodes()
	{
		// The HashSet drops repeated references, and RemoveAll then drops nulls, which under
		// Unity's == also covers destroyed nodes.
		connectedNodes = new HashSet<PuzzleNode>(connectedNodes).ToList();
		connectedNodes.RemoveAll(x => x == null);
	}

	/// <summary>
	/// With doEffects false the camera shake and click sound are skipped, but the path is still
	/// recorded and the sprite updated.
	/// </summary>
	public void OccupyNodeWithPath(PathDrawer.Path path, bool doEffects = true)
	{
		if (doEffects)
		{
			// cam shake
			FPPCodeCameraController.instance.ShakeCamera(0.005f, 0.05f, float.MaxValue, 0.1f);
		
			// sound
			AudioController.Instance.PlaySoundAtLimitedFrequency("FPP_Programming_UI_ClickALT", 0.05f, CustomRandom.RandomBetween(0.9f, 1.1f));
		}
	
		occupyingPath = path;
		UpdateAppearance();
	}

	public void SetNodeBlocker(NodeBlocker blocker)
	{
		occupyingBlocker = blocker;
		UpdateAppearance();
	}

	public void OnNodeSwitchSwitched()
	{
		// Requires a Switch to be set; the node becomes inactive whenever the switch's active path
		// does not contain it.
		inactive = !Switch.ActivePath.Contains(this);
		UpdateAppearance();
	}

	public void Clear()
	{
		occupyingPath = null;
		UpdateAppearance();
	}

	/// <summary>
	/// With splitterFlipX set, returns the first neighbour whose y differs by more than 0.1;
	/// otherwise, the first whose x differs by more than 0.1. Returns null if none does.
	/// </summary>
	public PuzzleNode GetSplitterEntryNode()
	{
		PuzzleNode entry;
		
		if (splitterFlipX) // flip X means we want to enter from y axis
		{
			entry = connectedNodes.Find(n => Mathf.Abs(n.transform.position.y - transform.position.y) > 0.1f); // find the node with the same x position
		}
		else // otherwise, find the node with the same y position
		{
			entry = connectedNodes.Find(n => Mathf.Abs(n.transform.position.x - transform.position.x) > 0.1f);
		}

		return entry;
	}

	public bool BothSplitExitsClear()
	{
		// If no entry is found, every neighbour is treated as an exit and checked.
		PuzzleNode entry = GetSplitterEntryNode();

		foreach (PuzzleNode node in connectedNodes)
		{
			if (node != entry)
			{
				if (node != null && node.Blocked)
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Priority runs occupied, then blocker, then switch, then plain grey. Sorting orders -2, -3
	/// and -4 draw occupied nodes above blocked ones and those above idle ones. An occupied node on
	/// an inactive route still shows the switch's inactive colour.
	/// </summary>
	private void UpdateAppearance()
	{
		SpriteRenderer sr = GetComponent<SpriteRenderer>();

		if (sr != null)
		{
			if (Occupied)
			{
				sr.color = Color.white;
				sr.sortingOrder = -2;
				sr.sprite = defaultSprite;
				sr.material = defaultMat;

				if (nodeSwitch != null)
				{
					sr.color = inactive ? Switch.inactiveColor : Switch.activeColor;
				}
			}
			else if (OccupyingBlocker != null)
			{
				sr.color = blockedColor;
				sr.sortingOrder = -3;
				sr.sprite = blockedSprite;
				sr.material = defaultMat;
			}
			else if (nodeSwitch != null)
			{
				sr.color = inactive ? Switch.inactiveColor : Switch.activeColor;
				sr.sortingOrder = DEFAULT_SORT_ORDER;
				sr.sprite = inactive ? inactiveSprite : defaultSprite;
				sr.material = colorOverlayMat;
			}
			else
			{
				sr.color = new Color(0.302f, 0.302f, 0.302f);
				sr.sortingOrder = DEFAULT_SORT_ORDER;
				sr.sprite = defaultSprite;
				sr.material = colorOverlayMat;
			}
		}

		// Splitter nodes forward their occupied state to a child NodeSplitter, if one exists.
		if (isSplitterNode)
		{
			NodeSplitter block = GetComponentInChildren<NodeSplitter>();

			if (block != null)
			{
				block.SetOccupied(Occupied);
			}
		}
	}
}

}
