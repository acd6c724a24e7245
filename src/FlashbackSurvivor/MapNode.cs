/*
 * A clickable map node that colours its fill by hover and occupancy and forwards clicks to
 * PlayerMapMovement while MapController allows node selection. A node counts as an event node
 * while its eventId is set and not yet in the progress flags. Hover feedback also checks every
 * node on the breadth-first path from the player's current node to this one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class MapNode : InteractableObject
	{
		public string eventId;
		public bool glitchTransition;

		[Header("Pathing")]
		public List<MapNode> connectedNodes;

		[Header("Node Parameters")]
		public Color defaultColor;
		public Color hoveringColor;
		public Color occupiedColor;
		public Color eventHoveringColor;
		public Color eventOccupiedColor;
		[Header("References")]
		[SerializeField]
		private SpriteRenderer fill;
		[SerializeField]
		private GameObject combatIcon;

		/// <summary>
		/// Back-pointer written by MapNodeManager.GetPathToNode during its search and reset on
		/// every node at the start of each search.
		/// </summary>
		[HideInInspector]
		public MapNode parent;

		protected virtual void Start()
		{
			if (PlayerMapMovement.instance.CurrentNode != this)
			{
				OnBecomeUnoccupied();
			}
			combatIcon.SetActive(HasEvent());
		}

		public override CursorType GetInteractionType()
		{
			if (PlayerMapMovement.instance.CurrentNode == this || !MapController.instance.nodeSelectionEnabled)
			{
				return CursorType.Default;
			}
			else if (HasEvent() || PathHasEvent())
			{
				return CursorType.Action;
			}
			return CursorType.Putdown;
		}

		public override void OnCursorSelectEnd()
		{
			if (MapController.instance.nodeSelectionEnabled)
			{
				PlayerMapMovement.instance.OnNodePressed(this);
			}
		}

		public override void OnCursorEnter()
		{
			if (PlayerMapMovement.instance.CurrentNode != this)
			{
				fill.color = HasEvent() || PathHasEvent() ? eventHoveringColor : hoveringColor;
			}
		}

		public override void OnCursorExit(bool wasDragOff)
		{
			if (PlayerMapMovement.instance.CurrentNode != this)
			{
				fill.color = defaultColor;
			}
		}

		public virtual void OnBecomeOccupied()
		{
			fill.color = HasEvent() ? eventOccupiedColor : occupiedColor;
		}

		public virtual void OnBecomeUnoccupied()
		{
			fill.color = defaultColor;
		}

		public bool HasEvent()
		{
			return !string.IsNullOrEmpty(eventId) && !GameData.SurvivorData.progressFlags.Contains(eventId);
		}

		private bool PathHasEvent()
		{
			List<MapNode> nodesToHere = MapNodeManager.instance.GetPathToNode(PlayerMapMovement.instance.CurrentNode, this);
			if (nodesToHere != null && nodesToHere.Count > 0)
			{
				// Find returns a MapNode, tested through Unity's object-to-bool conversion. It is
				// null only when no node on the path, the current node and this one included, has
				// a pending event.
				if (nodesToHere.Find(x => x.HasEvent()))
				{
					return true;
				}
			}
			return false;
		}
	}
}
