/*
 * Keeps a width-by-height array of GridSpace objects, filled in Awake by GridBuilder.FindGrid from
 * child objects named by their coordinates, and publishes itself through a static instance. Other
 * code asks it for regions of spaces (cross, line, diamond by Manhattan distance), has it switch
 * spaces between activated and deactivated modes for movement, attack and enemy-range display,
 * draw an L-shaped movement path, and place or clear gas, mines and spikes. Nearly every method
 * indexes grid[x, y] with 0 <= x < width and 0 <= y < height, so the array must be filled before
 * any of them runs. Sprites for the path and the gas prefab are loaded from Resources on first use
 * and cached in fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSurvivor
{
	public class GridManager : MonoBehaviour
	{

		/// <summary>
		/// NUM_SPRITES is not a sprite: its value is the count of the members before it and sizes
		/// the movementPathSprites cache. The other names, lowercased, become the resource file
		/// suffix.
		/// </summary>
		public enum MovementPathSprite
		{
			Horizontal, Vertical, End, Filled, Corner, EndCorner, Pixel, NUM_SPRITES
		};

		/// <summary>
		/// Assigned in Awake, so it points at the most recently awoken GridManager.
		/// </summary>
		public static GridManager instance;

		[Header("Grid Properties")]
		public GameObject gridSpacePrefab;
		public int width;
		public int height;
		public float spacing;

		public float tileScale = 1f;

		public Sprite defaultSprite;
		public Sprite mouseOverSprite;

		public Color deactivatedTileColor;
		public Color movementTileColor;
		public Color movementBlockedTileColor;
		public Color attackTileColor;
		public Color attackBlockedTileColor;

		public GridSpace[,] grid;
		private List<GridSpace> allSpaces = new List<GridSpace>();

		private GameObject gasPrefab;
		/// <summary>
		/// Loaded on first access and kept in gasPrefab; if Resources.Load finds nothing it returns
		/// null and the load is retried on the next access.
		/// </summary>
		public GameObject GasPrefab
		{
			get
			{
				if (gasPrefab == null)
				{
					gasPrefab = Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/PoisonGasCloud");
				}
				return gasPrefab;
			}
		}

		/// <summary>
		/// One slot per MovementPathSprite value, each filled the first time GetMovementPathSprite
		/// asks for it.
		/// </summary>
		private Sprite[] movementPathSprites = new Sprite[(int)MovementPathSprite.NUM_SPRITES];

		public List<GridSpace> AllSpaces { get { return allSpaces; } }

		/// <summary>
		/// FindGrid must run first: DeactivateAll and the allSpaces loop both index grid. allSpaces
		/// ends up in x-major order, all y for x = 0, then for x = 1, and so on.
		/// </summary>
		void Awake()
		{
			instance = this;
			GetComponent<GridBuilder>().FindGrid();
			DeactivateAll();
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					allSpaces.Add(grid[i, j]);
				}
			}
		}

		/// <summary>
		/// Lower objects on screen get a higher order and draw in front, e.g. y = 1.25 gives -1250
		/// and y = -0.5 gives 500; the int cast truncates, so positions closer than 0.001 can share
		/// an order.
		/// </summary>
		public static int GetSortOrder(Transform t)
		{
			return (int)(-t.position.y * 1000);
		}

		public Sprite GetMovementPathSprite(MovementPathSprite sprite)
		{
			if (movementPathSprites[(int)sprite] == null)
			{
				// For example EndCorner loads "grid_space_arrow_endcorner".
				movementPathSprites[(int)sprite] = Resources.Load<Sprite>("Art/FlashbackSurvivor/grid_space_arrow_" + sprite.ToString().ToLower());
			}
			return movementPathSprites[(int)sprite];
		}

		/// <summary>
		/// Scans in x-major order and returns the first space flagged Interacting, or null when
		/// none is.
		/// </summary>
		public GridSpace GetInteractingSpace()
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					if (grid[i, j].Interacting)
					{
						return grid[i, j];
					}
				}
			}
			return null;
		}

		public bool WithinBounds(int x, int y)
		{
			return (x >= 0 && x < width && y >= 0 && y < height);
		}

		public void SetAllDisabled(bool disabled)
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					grid[i, j].Disabled = disabled;
				}
			}
		}

		/// <summary>
		/// Besides resetting every space, restores enemies to white, which undoes the tinting from
		/// ColorEnemiesBasedOnAttackRegion; skipped when no UnitManager exists.
		/// </summary>
		public void DeactivateAll()
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					grid[i, j].Deactivate();
				}
			}
			if (UnitManager.instance)
				UnitManager.instance.SetAllEnemyUnitsColor(Color.white);
		}

		public void HideAll()
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					grid[i, j].Hide();
				}
			}
		}

		/// <summary>
		/// Spaces outside the region are deactivated, except in AttackDuringMovement and
		/// ShowAllEnemyRange, which leave them as they are so the result overlays what an earlier
		/// call showed. A zero-damage activator tints no enemies and gets no attack highlights in
		/// AttackDuringMovement.
		/// </summary>
		public void ActivateRegion(List<GridSpace> region, GridSpace.Mode mode, Unit activator)
		{
			bool canAttack = activator.stats.AttackDamage > 0;
			if (mode == GridSpace.Mode.Attack || mode == GridSpace.Mode.AttackDuringMovement)
			{
				if (canAttack)
				{
					ColorEnemiesBasedOnAttackRegion(region);
				}
			}
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					bool spaceIsUnoccupied = grid[i, j].occupyingUnit == null;
					// The && short-circuit keeps occupyingUnit from being read on an empty space.
					bool unitInSpaceIsTargetable = !spaceIsUnoccupied && !grid[i, j].occupyingUnit.IsFriendly && grid[i, j].occupyingUnit.CanTarget();
					bool spaceIsInRegion = region.Contains(grid[i, j]);
					if (!spaceIsInRegion)
					{
						if (mode != GridSpace.Mode.AttackDuringMovement && mode != GridSpace.Mode.ShowAllEnemyRange)
						{
							grid[i, j].Deactivate();
						}
						continue;
					}

					if (mode == GridSpace.Mode.Movement)
					{
						if (spaceIsUnoccupied)
						{
							grid[i, j].Activate(GridSpace.Mode.Movement);
						}
						else
						{
							grid[i, j].Deactivate(GridSpace.Mode.Movement);
						}
					}
					else if (mode == GridSpace.Mode.AttackDuringMovement)
					{
						// Spaces already in Movement mode are left alone, so only the part of the
						// region beyond the movement area gets attack highlighting; empty spaces
						// there get Attack mode deactivated, occupied but non-targetable ones get
						// Movement mode deactivated.
						if (grid[i, j].currentMode != GridSpace.Mode.Movement)
						{
							if (unitInSpaceIsTargetable && canAttack)
							{
								grid[i, j].Activate(GridSpace.Mode.Attack);
							}
							else
							{
								grid[i, j].Deactivate(spaceIsUnoccupied ? GridSpace.Mode.Attack : GridSpace.Mode.Movement);
							}
						}
					}
					else if (mode == GridSpace.Mode.Attack)
					{
						// A space is attackable only if it holds a unit on the other side from the
						// activator that CanTarget; empty, same-side or untargetable spaces are
						// deactivated in Attack mode.
						if (spaceIsUnoccupied || activator.IsFriendly == grid[i, j].occupyingUnit.IsFriendly || !grid[i, j].occupyingUnit.CanTarget())
						{
							grid[i, j].Deactivate(mode);
						}
						else
						{
							grid[i, j].Activate(GridSpace.Mode.Attack);
						}
					}
					else if (mode == GridSpace.Mode.ShowEnemyRange || mode == GridSpace.Mode.ShowAllEnemyRange)
					{
						grid[i, j].Activate(mode);
					}
				}
			}
		}

		public GridSpace ClosestSpaceToRealPos(Vector3 pos, bool positionIs3D = false)
		{
			// Linear search seeded with [0,0]; the strict > keeps the earlier space on ties. In 2D
			// mode the Vector2 conversions drop z from both positions.
			GridSpace bestSpace = this.grid[0, 0];
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					if (positionIs3D)
					{
						if (Vector3.Distance(bestSpace.transform.position, pos) > Vector3.Distance(grid[i, j].transform.position, pos))
						{
							bestSpace = grid[i, j];
						}
					}
					else
					{
						if (Vector2.Distance(bestSpace.transform.position, pos) > Vector2.Distance(grid[i, j].transform.position, pos))
						{
							bestSpace = grid[i, j];
						}
					}
				}
			}
			return bestSpace;
		}

		public List<Unit> GetAdjacentUnitsToSpace(GridSpace center)
		{
			List<Unit> adjacentUnits = new List<Unit>();
			// The cross of range 1 includes center, which is skipped below, so at most four units
			// come back.
			List<GridSpace> crossSpaces = GetSpacesInCross(center, 1);
			foreach (GridSpace space in crossSpaces)
			{
				if (space.occupyingUnit != null && space != center)
				{
					adjacentUnits.Add(space.occupyingUnit);
				}
			}
			return adjacentUnits;
		}

		// Cross region centered from center space.
		// Grows outward for amount of spaces equal to the range argument.
		public List<GridSpace> GetSpacesInCross(GridSpace center, int range)
		{
			List<GridSpace> region = new List<GridSpace>();
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					int deltaX = Mathf.Abs(x - center.x);
					int deltaY = Mathf.Abs(y - center.y);
					// Manhattan distance plus the same-row-or-column test below; e.g. center (3,3)
					// with range 2 gives the center and up to eight spaces, (1..5,3) and (3,1..5),
					// clipped at the grid edges.
					bool inRadius = (deltaX + deltaY <= range);
					if (inRadius)
					{
						if (center.x == x || center.y == y)
							region.Add(grid[x, y]);
					}
				}
			}
			return region;
		}

		// Region in a direction for a specific length, relative to a center.
		// NOTE: intended to be used for horizontal and vertical directions only
		public List<GridSpace> GetSpacesInLine(GridSpace start, int directionX, int directionY, int length)
		{
			List<GridSpace> region = new List<GridSpace>();
			for (int i = 0; i < length; i++)
			{
				// Starts one step past start, so start itself is never included; e.g. start (2,2),
				// direction (1,0), length 3 yields (3,2), (4,2), (5,2). Out-of-bounds steps are
				// skipped rather than ending the loop.
				int posX = start.x + ((i + 1) * directionX);
				int posY = start.y + ((i + 1) * directionY);
				if (posX < width && posX >= 0 && posY < height && posY >= 0)
				{
					region.Add(grid[posX, posY]);
				}
			}
			return region;
		}

		// Square region centered from center space, growing in a radius equal to the radius argument
		public List<GridSpace> GetSpacesInRadius(GridSpace center, int radius)
		{
			List<GridSpace> region = new List<GridSpace>();
			if (radius == 0)
			{
				region.Add(center);
				return region;
			}
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					int deltaX = Mathf.Abs(x - center.x);
					int deltaY = Mathf.Abs(y - center.y);
					// Manhattan distance makes a diamond: radius 1 gives the center plus four
					// neighbours, radius 2 up to 13 spaces.
					bool inRadius = (deltaX + deltaY <= radius);
					if (inRadius)
					{
						region.Add(grid[x, y]);
					}
				}
			}
			return region;
		}

		/// <summary>
		/// Enemies standing in the region get attackBlockedTileColor, all other enemies a faded
		/// color; null entries in enemyTeam are skipped.
		/// </summary>
		private void ColorEnemiesBasedOnAttackRegion(List<GridSpace> attackRegion)
		{
			List<Unit> unitsInAttackRegion = new List<Unit>();
			List<Unit> unitsThatCanBeHitLater = new List<Unit>();
			List<EnemyUnit> enemiesToColor = UnitManager.instance.enemyTeam;
			foreach (EnemyUnit enemy in enemiesToColor)
			{
				if (enemy == null)
				{
					continue;
				}
				if (attackRegion.Exists(x => x == enemy.currentSpace))
				{
					unitsInAttackRegion.Add(enemy);
				}
				else
				{
					unitsThatCanBeHitLater.Add(enemy);
				}
			}
			UnitManager.instance.SetUnitsColor(unitsInAttackRegion, attackBlockedTileColor);
			UnitManager.instance.SetUnitsColor(unitsThatCanBeHitLater, TextColorUtil.FADED_DARK_COLOR);
		}

		public void ShowMovementPathToSpace(GridSpace endSpace)
		{
			if (UnitManager.instance != null && UnitManager.instance.activeUnit != null)
			{
				GridSpace startSpace = UnitManager.instance.activeUnit.currentSpace;
				List<GridSpace> path = GetPathToSpace(startSpace, endSpace);
				// GetPathToSpace leaves out the start, so it is put back at the front; each space
				// receives the whole path list. Nothing is shown when there is no active unit.
				path.Insert(0, startSpace);

				foreach (GridSpace space in path)
				{
					space.ShowAsPartOfPath(true, path);
				}
			}
		}

		public void ClearMovementPath()
		{
			foreach (GridSpace space in AllSpaces)
			{
				space.ShowAsPartOfPath(false, null);
			}
		}

		public List<GridSpace> GetPathToSpace(GridSpace startSpace, GridSpace endSpace)
		{
			// The path excludes start and includes end; e.g. (1,1) to (3,2) X-first is
			// (2,1),(3,1),(3,2) and Y-first is (1,2),(2,2),(3,2). If any X-first space is not
			// Valid the Y-first path is returned without checking it; equal start and end give an
			// empty list.
			List<GridSpace> path = XFirstPathToSpace(startSpace, endSpace);
			if (path.Exists(x => !x.Valid))
			{
				path = YFirstPathToSpace(startSpace, endSpace);
			}
			return path;
		}

		private List<GridSpace> XFirstPathToSpace(GridSpace startSpace, GridSpace endSpace)
		{
			int deltaX = endSpace.x - startSpace.x;
			int deltaY = endSpace.y - startSpace.y;
			List<GridSpace> path = new List<GridSpace>();
			for (int i = 1; i < Mathf.Abs(deltaX) + 1; i++)
			{
				path.Add(grid[startSpace.x + ((int)Mathf.Sign(deltaX) * i), startSpace.y]);
			}
			for (int j = 1; j < Mathf.Abs(deltaY) + 1; j++)
			{
				path.Add(grid[startSpace.x + deltaX, startSpace.y + ((int)Mathf.Sign(deltaY) * j)]);
			}
			return path;
		}

		private List<GridSpace> YFirstPathToSpace(GridSpace startSpace, GridSpace endSpace)
		{
			int deltaY = endSpace.y - startSpace.y;
			int deltaX = endSpace.x - startSpace.x;
			List<GridSpace> path = new List<GridSpace>();
			for (int i = 1; i < Mathf.Abs(deltaY) + 1; i++)
			{
				path.Add(grid[startSpace.x, startSpace.y + ((int)Mathf.Sign(deltaY) * i)]);
			}
			for (int j = 1; j < Mathf.Abs(deltaX) + 1; j++)
			{
				path.Add(grid[startSpace.x + ((int)Mathf.Sign(deltaX) * j), startSpace.y + deltaY]);
			}
			return path;
		}

		public void SpawnPoisonGas(List<Vector2> locations, bool immediate = false)
		{
			foreach (Vector2 location in locations)
			{
				// Coordinates are truncated to int and must lie inside the grid.
				grid[(int)location.x, (int)location.y].SpawnGas(GasPrefab, immediate);
			}
		}

		public void ClearPoisonGas(bool immediate = false)
		{
			bool anyHadGas = false;
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					// Checked before ClearGas so the sound below only plays when some gas was
					// actually present.
					if (grid[i, j].HasGas)
						anyHadGas = true;
					grid[i, j].ClearGas(immediate);
				}
			}
			if (!immediate && anyHadGas)
			{
				// Immediate clears are silent.
				AudioController.Instance.PlaySound("Vurm_ToxicGas_Clear");
			}
		}

		public List<Vector2> GetGasLocations()
		{
			// Coordinates in the same form SpawnPoisonGas accepts, listed in x-major order.
			List<Vector2> locations = new List<Vector2>();
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					if (grid[i, j].HasGas)
					{
						locations.Add(new Vector2(i, j));
					}
				}
			}
			return locations;
		}

		public void SetMines(List<Vector2> locations)
		{
			// Existing mines are removed first, so the list replaces the grid's mines rather than
			// adding to them.
			ClearMines();
			foreach (Vector2 location in locations)
			{
				grid[(int)location.x, (int)location.y].LayMine(false);
			}
		}

		/// <summary>
		/// Coordinates in the same form SetMines accepts, listed in x-major order.
		/// </summary>
		public List<Vector2> GetMineLocations()
		{
			List<Vector2> locations = new List<Vector2>();
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					if (grid[i, j].HasMine)
					{
						locations.Add(new Vector2(i, j));
					}
				}
			}
			return locations;
		}

		private void ClearMines()
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					if (grid[i, j].HasMine)
					{
						grid[i, j].ClearMine();
					}
				}
			}
		}

		/// <summary>
		/// Calls ClearSpikes on every space without checking whether it has spikes.
		/// </summary>
		public void ClearSpikes()
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					grid[i, j].ClearSpikes();
				}
			}
		}
	}
}
