/*
 * Serializable layout data for a grid of puzzle nodes. Each NodeLocation stores grid coordinates,
 * an optional PuzzleNode, blocker and switch ids, four connection flags and a LocationType. The
 * component holds grid spacing, offset and size, the list of locations and the lists of blockers
 * and switches. The CycleType method reads Event.current, so it must run inside an IMGUI event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
	public class NodesPuzzleCreator : MonoBehaviour
	{
		[System.Serializable]
		public class NodeLocation
		{
			public int x;
			public int y;
			public PuzzleNode node;
			public int blockerID;
			public int switchID;
			public bool switchPath1;

			[HideInInspector]
			public bool connectedUp = true;
			
			[HideInInspector]
			public bool connectedDown = true;
			
			[HideInInspector]
			public bool connectedLeft = true;
			
			[HideInInspector]
			public bool connectedRight = true;
			
			public LocationType type;

			public NodeLocation(int x, int y)
			{
				this.x = x;
				this.y = y;
				connectedUp =  connectedDown = connectedLeft = connectedRight = true;
			}
			
			public bool Active()
			{
				return type != LocationType.None;
			}

			/// <summary>
			/// With Shift held nothing changes, and with Control held the type toggles between None
			/// and Basic. Otherwise the type steps None, Basic, Start, End, SplitterX, then back to
			/// None, because any value above 4 resets to 0.
			/// </summary>
			public void CycleType()
			{
				if (Event.current.shift)
				{
					return;
				}

				if (Event.current.control)
				{
					if (type == LocationType.None)
					{
						type = LocationType.Basic;
					}
					else
					{
						type = LocationType.None;
					}
					
					return;
				}
				
				type = (LocationType) ((int) type + 1);

				if ((int) type > 4)
				{
					type = 0;
				}
			}
			
			/// <summary>
			/// Gives the one-character label for the location's type; unlisted values fall to the
			/// default and show a blank.
			/// </summary>
			public string ButtonSign()
			{
				switch (type)
				{
					default:
					case LocationType.None:
						return " ";

					case LocationType.Basic:
						return "x";

					case LocationType.Start:
						return "s";

					case LocationType.End:
						return "e";

					case LocationType.SplitterX:
						return "X";

					case LocationType.SplitterY:
						return "Y";
				}
			}
		}

		public enum LocationType
		{
			None,
			Basic,
			Start,
			End,
			SplitterX,
			SplitterY
		}
		
		[Header("Grid Parameters")]
		public Vector2 nodeSpacing;
		public Vector2 nodesOffset;
		
		[Space, Header("Grid")]
		public int sizeX;
		public int sizeY;

		[HideInInspector]
		public NodeLocation viewedNodeLocation;
		
		[HideInInspector]
		public List<NodeLocation> nodeLocations;
		
		public List<NodeBlocker> nodeBlockers = new List<NodeBlocker>();
		public List<NodeSwitch> nodeSwitches = new List<NodeSwitch>();

		private List<PuzzleNode[]> nodePairs = new List<PuzzleNode[]>();
	}
}
