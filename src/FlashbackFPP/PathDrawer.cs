/*
 * Lets the player drag paths from a handle across puzzle nodes with the cursor.
 * StartPathFromHandle creates the root Path, and a non-null RootPath means drawing is in progress.
 * Each Update stretches the current path's head toward the cursor, mirrors the other leaf paths,
 * and advances them onto nodes only when all of them can move together. Splitter nodes turn a path
 * into a parent with two child paths, the second mirrored around the splitter. completedPaths
 * holds finished end paths and split parents; the handle and entity queries read it, and releasing
 * Confirm completes or discards the drawing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FlashbackFPP
{
	public class PathDrawer : MonoBehaviour
	{
		/// <summary>
		/// One branch of a drawn path tree: nodes are in visiting order with the head last, and
		/// childPaths holds the two branches created at a splitter.
		/// </summary>
		public class Path
		{
			public List<PuzzleNode> nodes = new List<PuzzleNode>();
			public PathRenderer line;
			public HandleInteractable handle;
			public ActionBox action;
			public EntityBox entity;
			public bool completed;
			public Path parentPath;
			public List<Path> childPaths = new List<Path>();
			public bool flippedX;
			public bool flippedY;
			public Vector2 flipCenter;
			
			public PuzzleNode CurrentNode
			{
				get { return nodes.Count > 0 ? nodes.Last() : null; }
			}

			public bool HasClone
			{
				get { return childPaths.Count > 0; }
			}

			/// <summary>
			/// Looks for the parent's other child; a root path has no parent and returns null.
			/// </summary>
			public Path Sibling
			{
				get
				{
					if(parentPath != null)
					{
						return parentPath.childPaths.Find (x => x != this);
					}

					return null;
				}
			}

			/// <summary>
			/// Includes this path itself, so a path with no children yields a one-element list.
			/// </summary>
			public List<Path> GetChildPaths()
			{
				List <Path> hierarchy = GetChildrenRecursive(this, new List<Path>());
				return hierarchy;
			}

			/// <summary>
			/// Climbs parentPath links to the root first, so every path in one tree returns the
			/// same list.
			/// </summary>
			public List <Path> GetHierarchy()
			{
				Path rootPath = this;
				while (rootPath.parentPath != null) rootPath = rootPath.parentPath;
				return rootPath.GetChildPaths();
			}

			/// <summary>
			/// Searches in pre-order starting with this path, so the path's own entity wins over a
			/// descendant's.
			/// </summary>
			public EntityBox GetEntityInChildren()
			{
				foreach(Path childPath in GetChildPaths())
				{
					if(childPath.entity != null)
					{
						return childPath.entity;
					}
				}

				return null;
			}

			public bool HasCompletedChild()
			{
				return GetChildPaths().Exists(x => x.completed);
			}

			public void AddNode (PuzzleNode node)
			{
				nodes.Add(node);
			}

			/// <summary>
			/// Tears down this path and, recursively, all its descendants: it notifies the handle,
			/// destroys the line object, clears each visited node, then detaches from the parent.
			/// </summary>
			public void Clear()
			{
				if (handle != null)
				{
					handle.OnLineCancelled();
				}
				
				line.Clear();
				Destroy(line.gameObject);

				foreach (PuzzleNode node in nodes)
				{
					node.Clear();
				}

				// Each direct child clears its own descendants; the list is copied because
				// children detach themselves from it while it is walked.
				foreach (Path clonePath in childPaths.ToList())
				{
					if (clonePath != this)
					{
						clonePath.Clear();
					}
				}

				if(parentPath != null)
				{
					parentPath.childPaths.Remove(this);
				}
			}

			/// <summary>
			/// Adds in pre-order: for a root R with children A and B, where A has child C, the
			/// result is R, A, C, B.
			/// </summary>
			private List<Path> GetChildrenRecursive(Path parent, List<Path> hierarchy)
			{
				hierarchy.Add(parent);

				foreach (Path child in parent.childPaths)
				{
					GetChildrenRecursive(child, hierarchy);
				}

				return hierarchy;
			}
		}
		
		[SerializeField]
		private GameObject pathRendererPrefab;

		[SerializeField]
		private Sprite completedPathHeadSprite;
		
		[SerializeField]
		private Animation gridBackgroundAnim;


		/// <summary>
		/// Finished end paths plus split parents; ClearPathHierarchy and DestroyPath remove
		/// entries.
		/// </summary>
		private List<Path> completedPaths = new List<Path>();
		/// <summary>
		/// Scratch lists rebuilt on each UpdatePathHead; reachedNodes and reachingPaths are filled
		/// in step, one entry per reaching leaf.
		/// </summary>
		private List<PuzzleNode> reachedNodes = new List<PuzzleNode>();
		private List<PuzzleNode> backtrackingNodes = new List<PuzzleNode>();
		private List<Path> reachingPaths = new List<Path>();
		private List<Path> indirectlyConnectingPaths = new List<Path>();

		private Path RootPath { get; set; }

		/// <summary>
		/// The path whose head follows the cursor directly; after a split it becomes the unflipped
		/// clone, and the other leaves mirror it.
		/// </summary>
		private Path CurrentPath { get; set; }

		/// <summary>
		/// Resolved through the panel's current puzzle on each access, so it follows whichever
		/// puzzle is active.
		/// </summary>
		public static PathDrawer Instance
		{
			get { return NodesPanel.instance.CurrentPuzzle.PathDrawer; }
		}

		public bool IsDrawing
		{
			get { return RootPath != null; }
		}

		//how long a path segment can be before stops being able to keep drawing
		private const float MAX_LENGTH = 1.5f;

		/// <summary>
		/// Connected only if a path from this handle has a completed path somewhere in its tree,
		/// itself included.
		/// </summary>
		public bool HandleIsConnected(HandleInteractable handle)
		{
			return completedPaths.Exists (x => x.handle == handle && x.HasCompletedChild());
		}

		public bool EntityIsConnected(EntityBox entity)
		{
			return completedPaths.Exists (x => x.entity == entity);
		}

		public EntityBox GetEntityConnectedToHandle(HandleInteractable handle)
		{
			var path = completedPaths.Find (x => x.handle == handle);
			if (path != null) 
			{
				return path.GetEntityInChildren ();
			}

			return null;
		}

		/// <summary>
		/// Root paths are the only ones given a handle and action box. The bool cast uses Unity's
		/// object existence check, so the sound plays when a NodeBlocker is a parent of the handle.
		/// </summary>
		public void StartPathFromHandle(HandleInteractable handle)
		{
			bool isSadoEye = (bool)handle.GetComponentInParent<NodeBlocker> ();
			if(isSadoEye)
			{
				AudioController.Instance.PlaySoundAtLimitedFrequency(GetSadoEyeSoundId(), 0.25f, 1f, 1f, string.Empty);
			}
			
			RootPath = StartPathFromNode (handle.Node, null);
			CurrentPath = RootPath;
			RootPath.action = handle.GetComponentInParent<ActionBox>();
			RootPath.handle = handle;
			handle.Node.OccupyNodeWithPath(RootPath, true);
		}

		/// <summary>
		/// The line starts with two points on the node: the first stays fixed and the second is the
		/// head that UpdatePathHead moves.
		/// </summary>
		private Path StartPathFromNode (PuzzleNode node, Path parentPath)
		{
			Path path = CreatePath ();

			PathRenderer line = path.line;
			line.CreateLine (new List<Vector3> () { node.transform.position, node.transform.position }, true, Color.white);

			path.AddNode(node);

			return path;
		}

		private Path CreatePath ()
		{
			Path path = new Path ();
			GameObject lineObject = Instantiate (pathRendererPrefab) as GameObject;
			lineObject.transform.parent = transform;
			path.line = lineObject.GetComponent<PathRenderer> ();

			return path;
		}

		/// <summary>
		/// ClearPathHierarchy ignores null, so a line with no completed path leaves nothing
		/// removed, though the effects still play.
		/// </summary>
		public void DestroyPathHierarchy(PathRenderer line, bool doEffects = true)
		{
			Path endPath = completedPaths.Find (x => x.line == line);
			ClearPathHierarchy (endPath);

			if (doEffects)
			{
				AudioController.Instance.PlaySound ("FPP_Programming_UI_Click");
				FPPCodeCameraController.instance.ShakeCamera (0.025f, 0.05f, float.MaxValue, 0.2f);
			}
		}

		/// <summary>
		/// Unlike DestroyPathHierarchy, this clears only the matched path and its descendants and
		/// removes only that path from completedPaths.
		/// </summary>
		public void DestroyPath (PathRenderer line)
		{
			Path endPath = completedPaths.Find (x => x.line == line);
			endPath.Clear ();
			completedPaths.Remove (endPath);
		}

		/// <summary>
		/// A node is reachable only if the path's line has a head point and the node is not a start
		/// node. It must also be unblocked unless it is an end node. A splitter node must be
		/// entered from its entry node with both exits clear.
		/// </summary>
		private bool PathCanReachNode (Path path, PuzzleNode node)
		{
			if (path == null || node == null) return false;
			bool notZeroPath = path != null && path.line.points.Count > 1;
			bool notStartNode = !node.isStartNode;
			bool clear = !node.Blocked || node.isEndNode;
			bool notSplittersParentNode = node.isSplitterNode && node.GetSplitterEntryNode () != path.CurrentNode;
			bool includesSplitterConditions = !node.isSplitterNode || node.BothSplitExitsClear ();

			return notZeroPath && notStartNode && clear && !notSplittersParentNode && includesSplitterConditions;
		}

		/// <summary>
		/// Three outcomes follow: stepping back to the previous node, flashing the head red on an
		/// occupied node, or advancing onto a free node. Advancing happens directly or through one
		/// intermediate neighbour.
		/// </summary>
		private void OnNodeReached (Path path, PuzzleNode node)
		{
			if (PathCanReachNode (path, node)) 
			{
				if (node.Occupied) 
				{
					// Clears and removes both the current node and the target, and drops two line
					// segments, so the path's current node becomes the one before the target.
					if(IsBacktrackingTo(path, node))
					{
						path.CurrentNode.Clear();
						path.nodes.Remove(path.CurrentNode);
						node.Clear();
						path.nodes.Remove(node);
						path.line.DestroyLastSegment();
						path.line.DestroyLastSegment();
					}
					else if(!path.nodes.Contains(node))
					{
						ShowPathBlocked (path, true);
					}
				} 
				else 
				{
					bool directNodeConnection = HasDirectNodeConnection (path, node);

					if (directNodeConnection)
					{
						//connect directly
						path.line.ChangePoint (path.line.points.Count - 1, node.transform.position);
						path.AddNode (node);
						node.OccupyNodeWithPath (path, true);
						
						if (node.isEndNode)
						{
							CompletePath(path);
						}
						else
						{
							// A fresh segment starting at the node becomes the head that follows
							// the cursor.
							path.line.CreateSegment (node.transform.position, node.transform.position, Color.white);
							if (node.isSplitterNode)
							{
								OnReachSplitterNode (path, node);
							}
						}
					}
					else
					{
						//attempt to connect indirectly
						PuzzleNode indirectNodeConnection = GetIndirectNodeConnection (path, node);

						if (indirectNodeConnection != null)
						{
							// Only the intermediate node is added here; the original target is
							// reached on a later call if the head is still near it.
							OnNodeReached (path, indirectNodeConnection);
						}
						else
						{
							ShowPathBlocked (path, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// For current node A and target C that is not adjacent, returns the first neighbour B of A
		/// that also links to C and that the path can reach. A null target matches nothing.
		/// </summary>
		private PuzzleNode GetIndirectNodeConnection (Path path, PuzzleNode node)
		{
			PuzzleNode path1NodeConnection = path.CurrentNode.connectedNodes
				.Find (x => x != path.CurrentNode && x.connectedNodes.Contains (node) && PathCanReachNode (path, x));

			return path1NodeConnection;
		}

		private bool HasDirectNodeConnection (Path path, PuzzleNode node)
		{
			return path.CurrentNode.connectedNodes.Contains (node);
		}

		/// <summary>
		/// Backtracking means the target is the second-to-last node; splitter nodes never count.
		/// </summary>
		private bool IsBacktrackingTo(Path path, PuzzleNode node)
		{
			return path.nodes.Count > 1 && path.nodes[path.nodes.Count - 2] == node && !node.isSplitterNode;
		}

		/// <summary>
		/// The parent goes into completedPaths, so handle and entity queries and ClearPathHierarchy
		/// can find it.
		/// </summary>
		private void OnReachSplitterNode (Path path, PuzzleNode splitterNode)
		{
			completedPaths.Add (path);
			
			Path cloneXPath = StartPathFromNode(splitterNode, path);
			Path cloneYPath = StartPathFromNode(splitterNode, path);

			path.childPaths.Add (cloneXPath);
			cloneXPath.parentPath = path;
			cloneXPath.flipCenter = splitterNode.transform.position;
			cloneXPath.flippedX = false;
			cloneXPath.flippedY = false;
			
			path.childPaths.Add (cloneYPath);
			cloneYPath.parentPath = path;
			cloneYPath.flipCenter = splitterNode.transform.position;
			// Only the Y clone takes the splitter's flip flags, so it draws a mirror image of the
			// X clone.
			cloneYPath.flippedX = splitterNode.splitterFlipX;
			cloneYPath.flippedY = splitterNode.splitterFlipY;

			CurrentPath = cloneXPath;

			PuzzleNode xNode = null;
			PuzzleNode yNode = null;

			// The entry node is already occupied, so the exits are the free neighbours in list
			// order. The first becomes xNode, and with more than two, yNode ends as the last.
			foreach (PuzzleNode connectedNode in splitterNode.connectedNodes)
			{
				if (!connectedNode.Occupied)
				{
					if (xNode == null)
					{
						xNode = connectedNode;
					}
					else
					{
						yNode = connectedNode;
					}
				}
			}

			OnNodeReached(cloneXPath, xNode);
			OnNodeReached(cloneYPath, yNode);

			// In a nested split the parent's sibling is mirroring this branch, so its flip center
			// moves by half the step from the splitter to the X exit.
			if (path.Sibling != null)
			{
				path.Sibling.flipCenter += (Vector2) (xNode.transform.position - splitterNode.transform.position) * 0.5f;
			}
			
			// Moves the cursor onto the X exit, in coordinates relative to this drawer, so drawing
			// continues from there.
			Cursor.instance.SetInputPosition (xNode.transform.position - transform.position);
		}

		/// <summary>
		/// On releasing Confirm, any path whose last node neighbours a free end node is connected
		/// to it. If none can be, the whole tree is discarded with a click and a camera shake.
		/// </summary>
		private void CancelDrawing ()
		{
			if (IsDrawing)
			{
				bool loweredBridge = false;
				
				foreach (Path path in RootPath.GetChildPaths ())
				{
					PuzzleNode lastNode = path.CurrentNode;
					PuzzleNode neighbourEndNode = lastNode.connectedNodes.Find (x => x.isEndNode && !x.Occupied);

					if (neighbourEndNode != null)
					{
						OnNodeReached (path, neighbourEndNode);

						if (!loweredBridge)
						{
							loweredBridge = true;
						}
					}
				}

				if (loweredBridge)
				{
					CheckForCompletePaths ();
				}
				else
				{
					ClearPathHierarchy (RootPath);
					EndDrawing ();
					
					AudioController.Instance.PlaySound ("FPP_Programming_UI_Click");
					FPPCodeCameraController.instance.ShakeCamera (0.015f, 0.05f, float.MaxValue, 0.1f);
				}
			}
		}

		/// <summary>
		/// Accepts any path in a tree and clears from its root, so the whole tree goes.
		/// </summary>
		private void ClearPathHierarchy (Path path)
		{
			if (path != null)
			{
				Path rootPath = path;
				while (rootPath.parentPath != null) rootPath = rootPath.parentPath;
				
				List<Path> hierarchy = rootPath.GetChildPaths();
				rootPath.Clear ();

				foreach (Path childPath in hierarchy)
				{
					// The hierarchy is gathered before rootPath.Clear, which detaches the
					// children, so every removed path is also dropped from
					// completedPaths.
					if (completedPaths.Contains (childPath))
					{
						completedPaths.Remove (childPath);
					}
				}
			}
		}

		/// <summary>
		/// Switch end nodes play no sound here, and blocker ends play one of the random blocker
		/// sounds. The splash is placed at the line's last point and destroyed after 2 seconds.
		/// </summary>
		private void CompletePath (Path path)
		{
			bool hasSwitch = path.nodes[path.nodes.Count - 1].GetComponentInParent<NodeSwitch>() != null;
			bool hasBlocker = path.nodes[path.nodes.Count - 1].GetComponentInParent<NodeBlocker>() != null;
			
			
			if (!hasSwitch)
			{
				string soundId = "FPP_Programming_UI_Confirm";

				if (hasBlocker)
				{
					soundId = GetSadoEyeSoundId();
				}
				
				AudioController.Instance.PlaySoundAtLimitedFrequency (soundId, 0.1f, 1f, 1f, string.Empty);
			}

			GameObject particle = Instantiate ((Resources.Load ("Prefabs/FlashbackFPP/PixelSplash") as GameObject));
			particle.transform.position = path.line.points [path.line.points.Count - 1];
			Destroy (particle, 2);

			gridBackgroundAnim.Play ("grid_wipe");

			path.line.PathHead.GetComponent<SpriteRenderer>().sprite = completedPathHeadSprite;
			// The entity comes from the end node's parents and is what EntityIsConnected and
			// GetEntityInChildren report.
			path.entity = path.nodes[path.nodes.Count - 1].GetComponentInParent<EntityBox>();
			path.completed = true;
			completedPaths.Add (path);
		}

		private string GetSadoEyeSoundId()
		{
			// Random.Range with ints excludes the maximum, so the suffix is 1, 2 or 3.
			return "FPP_CodeBlockU_SadoEye " + Random.Range (1, 4);
		}
		
		/// <summary>
		/// Repeatedly discards unfinished leaf paths other than the root, since clearing both
		/// children of a split parent turns it into a leaf. With parent P and unfinished children X
		/// and Y, the first pass clears X and Y and the second clears P.
		/// </summary>
		private void EndDrawing ()
		{
			bool discardedAPath = true;

			while (discardedAPath)
			{
				discardedAPath = false;

				foreach (Path parent in RootPath.GetChildPaths())
				{
					if (parent != RootPath && parent.childPaths.Count == 0 && !parent.completed)
					{
						parent.Clear ();
						discardedAPath = true;
					}
				}
			}
			
			RootPath = null;
			CurrentPath = null;
			Cursor.instance.visibleCursor.SetType (CursorType.Default);
			Cursor.instance.visibleCursor.transform.rotation = Quaternion.identity;
		}
		
		/// <summary>
		/// Clamps the current head to MAX_LENGTH from its last fixed point and mirrors the other
		/// leaves. It then moves every leaf onto a node only when all can move consistently.
		/// </summary>
		private void UpdatePathHead ()
		{
			if (!(IsDrawing && RootPath.line.points.Count > 1)) return;
			Vector2 cursorPosition = Cursor.instance.transform.position;
			Vector2 lastPoint = CurrentPath.line.points [CurrentPath.line.points.Count - 2];
			Vector2 finalPoint = cursorPosition;
			Vector2 direction = cursorPosition - lastPoint;
			// For last point (0,0) and cursor (3,0), the head is clamped to (1.5,0). The overshoot
			// of 1.5 gives a sine wobble of amplitude 0.65 on the angle passed to PolarOffset.
			if (direction.magnitude > MAX_LENGTH) 
			{
				finalPoint = lastPoint + Vector2.ClampMagnitude (direction, MAX_LENGTH);
				float targetAngle = CustomMath.GetAngleOnCircle(lastPoint, finalPoint) * Mathf.Rad2Deg;
				float overCircleDist = Vector2.Distance (finalPoint, cursorPosition);
				float wobbleValue = Mathf.Sin (Time.timeSinceLevelLoad * (overCircleDist + 4) * 10) * (0.5f + (overCircleDist * 0.1f));
				finalPoint = CustomMath.PolarOffset (lastPoint, MAX_LENGTH, targetAngle + wobbleValue);
			}
			CurrentPath.line.ChangePoint (CurrentPath.line.points.Count - 1, finalPoint);
			
			List<Path> parents = RootPath.GetChildPaths ();

			reachedNodes.Clear ();
			backtrackingNodes.Clear ();
			reachingPaths.Clear ();
			indirectlyConnectingPaths.Clear();

			// Only leaf paths move; split parents stay fixed.
			parents.RemoveAll (x => x.childPaths.Count > 0);

			bool pathsReachingSameNode = false;

			foreach (Path path in parents)
			{
				if (path.childPaths.Count == 0)
				{
					Path sibling = CurrentPath;
					Vector2 adjacentSplitterEndPoint = sibling.line.EndPoint;

					Vector2 distance = path.flipCenter - adjacentSplitterEndPoint;

					// A flipped axis reflects the current path's end through flipCenter: with
					// flipCenter.x 2 and end x 3, the mirrored x is 1. The current path itself is
					// unflipped and keeps its own point.
					Vector2 position = new Vector2(
						path.flippedX ? (path.flipCenter.x + distance.x) : adjacentSplitterEndPoint.x,
						path.flippedY ? (path.flipCenter.y + distance.y) : adjacentSplitterEndPoint.y
					);
					
					path.line.ChangePoint (path.line.points.Count - 1, position);
				}

				// A null nearNode yields neither a direct nor an indirect connection.
				PuzzleNode nearNode = NodeManager.Instance.GetNodeWithinRangeOfPoint (path.line.EndPoint, 0.5f);
				bool directNodeConnection = HasDirectNodeConnection(path, nearNode);
				bool indirectNodeConnection = GetIndirectNodeConnection(path, nearNode) != null;

				if (indirectNodeConnection)
				{
					indirectlyConnectingPaths.Add(path);
				}
				
				ShowPathBlocked (path, false);

				if (directNodeConnection || indirectNodeConnection)
				{
					if (PathCanReachNode (path, nearNode))
					{
						// Show if any parent is reaching to the same node
						if (reachedNodes.Contains (nearNode))
						{
							pathsReachingSameNode = true;
						}

						reachedNodes.Add (nearNode);
						reachingPaths.Add (path);
						
						if(IsBacktrackingTo(path, nearNode))
						{
							backtrackingNodes.Add(nearNode);
						}
					}
				}
			}

			//show if all the parents are connecting to the nodes but not to the same node
			bool allParentsAreReaching = parents.Count == reachedNodes.Count;
			bool isntJustBacktracking = backtrackingNodes.Count == 0 || backtrackingNodes.Count == reachedNodes.Count;
			bool isntIndirectConnection = indirectlyConnectingPaths.Count == 0 || indirectlyConnectingPaths.Count == reachedNodes.Count;

			if (allParentsAreReaching && isntJustBacktracking && isntIndirectConnection && !pathsReachingSameNode)
			{
				foreach (Path path in parents)
				{
					// reachedNodes matches the parents order here, because every parent added
					// exactly one entry in loop order.
					OnNodeReached (path, reachedNodes [parents.IndexOf (path)]);
				}
			}

			//show the blocked if any of the parents are connecting to the node but other parents are not
			if (reachedNodes.Count > 0 && !allParentsAreReaching)
			{
				// Leaves that are not reaching flash red, except when one of the reached nodes is
				// an end node.
				bool goingToEndNode = reachedNodes.Find (x => x.isEndNode) != null;

				if (!goingToEndNode)
				{
					foreach (Path path in parents)
					{
						if (!reachingPaths.Contains (path))
						{
							ShowPathBlocked (path, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Previous blink phase, so the blocked click plays only when the blink turns red.
		/// </summary>
		private bool wasCycleRed;
		
		private void ShowPathBlocked (Path path, bool blocked)
		{
			// sin(Time.time * 20) is positive about half the time, giving a red blink period near
			// 0.31 seconds.
			bool cycle = Mathf.Sin (Time.time * 20) > 0;
			Color c = blocked && cycle ? TextColorUtil.RED_COLOR : Color.white;
			
			if (blocked)
			{
				if (cycle && !wasCycleRed)
				{
					AudioController.Instance.PlaySoundAtLimitedFrequency("FPP_Programming_UI_Click", 0.05f, 0.8f, 0.5f, "Blocked");
				}

				wasCycleRed = cycle;
			}

			path.line.PathHead.GetComponent<SpriteRenderer>().color = c;
			
			if (path.line.HeadSegment != null)
			{
				path.line.HeadSegment.GetComponent<Renderer>().material.SetColor("_TintColor", c);
			}
		}

		/// <summary>
		/// Drawing ends once any completed path without children exists in the tree.
		/// </summary>
		private void CheckForCompletePaths ()
		{
			bool rootPathCompleted = false;
			
			if (RootPath != null)
			{
				foreach (Path path in RootPath.GetChildPaths())
				{
					if (!rootPathCompleted)
					{
						rootPathCompleted = path.completed && path.childPaths.Count == 0;
					}
				}
			}
			
			if (rootPathCompleted)
			{
				EndDrawing ();
			}
		}
		
		/// <summary>
		/// Each frame the heads move and snap, completion is checked, and the cursor takes the
		/// drawing style. Releasing Confirm then completes or discards the drawing.
		/// </summary>
		private void Update ()
		{
			if (InGameOptions.Paused) return;
			UpdatePathHead ();
			CheckForCompletePaths ();

			if (IsDrawing)
			{
				Cursor.instance.visibleCursor.SetType (CursorType.PixelHand);
				Cursor.instance.visibleCursor.transform.rotation = CurrentPath.line.PathHead.transform.rotation;
			}

			if (Input.GetButtonUp ("Confirm"))
			{
				CancelDrawing ();
			}
		}
	}
}
