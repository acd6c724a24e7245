using UnityEngine;

namespace FlashbackSurvivor
{
	public class GridBuilder : MonoBehaviour
	{

		public void BuildGrid()
		{
		}

		// Used if the grid gameObject is manually constructed, instead of generated through BuildGrid()
		public void FindGrid()
		{
			GridManager gridManager = GetComponent<GridManager>();
			gridManager.grid = new GridSpace[gridManager.width, gridManager.height];
			for (int x = 0; x < gridManager.width; x++)
			{
				for (int y = 0; y < gridManager.height; y++)
				{
					// Each tile child must be named exactly "[ x, y ]" with these spaces; a
					// missing or renamed child makes Find return null and throws here.
					gridManager.grid[x, y] = gridManager.transform.Find("[ " + x + ", " + y + " ]").GetComponent<GridSpace>();
				}
			}
		}
	}

}
