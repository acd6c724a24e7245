/*
 * Attaches the nearest plain puzzle node to this object, so the node moves with it. NodeManager
 * calls Initialize from its Start.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class EntityHook : MonoBehaviour
	{
		private PuzzleNode node;

		public PuzzleNode Node	{ get { return node; } }

		public void Initialize()
		{
			FindNode();
		}

		private void FindNode()
		{
			// Only nodes that are neither start nor end nodes, and that lie closer than 1 unit,
			// qualify. If none does, Node stays null.
			node = NodeManager.Instance.GetNodeWithinRangeOfPoint(transform.position, 1f, false, true);
			if (node != null)
			{
				node.transform.SetParent(transform);
				node.transform.position = transform.position;
			}
		}
	}
}
