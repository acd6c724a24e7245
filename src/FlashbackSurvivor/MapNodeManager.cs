using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class MapNodeManager : MonoBehaviour
	{
		public static MapNodeManager instance;
		public List<MapNode> nodes;

		public MapSequences mapSequences;

		private void Awake()
		{
			instance = this;
		}

		public MapNode GetNodeWithSaveId(int saveId)
		{
			return nodes.Find(x => x.saveLoadID == saveId);
		}

		public IEnumerator RunMapSequencesForNode(MapNode node)
		{
			if (mapSequences != null)
			{
				yield return StartCoroutine(mapSequences.OnMovingToNode(node));
			}
		}

		/// <summary>
		/// Breadth-first search, so the returned path has the fewest hops. Returns null if goal is
		/// unreachable.
		/// </summary>
		public List<MapNode> GetPathToNode(MapNode root, MapNode goal)
		{
			// Reset parents
			foreach (MapNode node in nodes)
			{
				node.parent = null;
			}

			List<MapNode> visitedNodes = new List<MapNode>();
			Queue<MapNode> visitationQueue = new Queue<MapNode>();
			visitedNodes.Add(root);
			visitationQueue.Enqueue(root);

			// Caps the loop at 250 dequeues; maps with more reachable nodes would stop early and
			// return null.
			int breakoutCounter = 0;
			while (visitationQueue.Count > 0)
			{
				breakoutCounter++;
				if (breakoutCounter > 250)
				{
					Debug.Log("Broke out of loop. Nodes not configured correctly!");
					break;
				}
				MapNode currentNode = visitationQueue.Dequeue();
				if (currentNode == goal)
				{
					// We have a path, return it
					List<MapNode> path = new List<MapNode>();
					path.Add(currentNode);
					MapNode parent = currentNode.parent;
					while (parent != null)
					{
						path.Add(parent);
						parent = parent.parent;
					}
					// The parent walk already reaches root, whose parent is null, so root is only
					// added when the walk did not end on it.
					if (path[path.Count - 1] != root)
					{
						path.Add(root);
					}
					path.Reverse();
					return path;
				}
				else
				{
					foreach (MapNode neighbor in currentNode.connectedNodes)
					{
						if (!visitedNodes.Contains(neighbor))
						{
							// Keep track of where we've been, and who got us there
							neighbor.parent = currentNode;
							visitedNodes.Add(neighbor);
							visitationQueue.Enqueue(neighbor);
						}
					}
				}
			}
			return null;
		}
	}
}
