/*
 * Drives one battle-grid tile: its highlight colour, click handling, planned-path arrow and the
 * gas, mine, spike and warning objects placed on it. Callers set the tile's role through Activate
 * or Deactivate, which set the tile colour, currentMode and the private clickable flag. The cursor
 * callbacks read that state and pass clicks on to UnitManager's active unit. Update then pulses or
 * fades the tile colour each frame and keeps the hover overlay in sync. Gas, mine, spikes and the
 * lethal-move skull are separate instantiated objects, and the tile tracks each one by holding a
 * reference to it; HasGas and HasMine just test those references for null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlashbackSurvivor
{
    public class GridSpace : InteractableObject
    {
        /// <summary>
        /// Activate gives Attack, Movement, ShowEnemyRange and ShowAllEnemyRange their own colours,
        /// while None and AttackDuringMovement leave the colour unchanged. Click handling acts only
        /// on Movement and Attack.
        /// </summary>
        public enum Mode
        {
            Movement,
            Attack,
            ShowEnemyRange,
            AttackDuringMovement,
            None,
            ShowAllEnemyRange
        }

        public FootstepSounds footstepSound = FootstepSounds.Grass;

        /// <summary>
        /// When this is set and UnitManager is enabled, Activate spawns spikes and returns early,
        /// so currentMode and clickable keep their previous values.
        /// </summary>
        public bool hasSpikes = false;
        /// <summary>
        /// A disabled tile gets alpha 0.1 and is made unclickable by SetDisabledColor. Update skips
        /// both the fade and the pulse for it, and GetInteractionType never offers Putdown for it
        /// unless a skull is being placed.
        /// </summary>
        public bool Disabled { get; set; }

        public bool spawnGasOnStart = false;
        public bool spawnMineOnStart = false;
        public bool Valid { get { return gameObject.activeSelf; } }
        public Mode currentMode = Mode.None;

        /// <summary>
        /// ClearGas and ClearMine null these references at once, so a new mine or gas can be added
        /// while the old gas object is still fading out.
        /// </summary>
        public bool HasMine { get { return mineObj != null; } }
        public bool HasGas { get { return gasObj != null; } }

        /// <summary>
        /// These are grid indices: GetAdjacentSpaces uses them to index GridManager.instance.grid,
        /// and ShowAsPartOfPath compares them to choose the arrow's direction.
        /// </summary>
        public int x, y;

        public Color deactivatedColor;

        public Color movementTileColor;
        public Color movementBlockedTileColor;

        public Color attackTileColor;
        public Color attackBlockedTileColor;

        public Sprite defaultSprite;
        public Sprite mouseOverSprite;

        [HideInInspector]
        public Unit occupyingUnit = null;

        /// <summary>
        /// Set only by Activate, Deactivate, Hide and SetDisabledColor. It gates clicks in Movement
        /// and Attack mode and whether the hover overlay is drawn.
        /// </summary>
        bool clickable = false;
        /// <summary>
        /// ShowAsPartOfPath rebuilds the arrow only when this flag changes. A tile that stays in
        /// the path keeps the orientation it was given when it joined.
        /// </summary>
        private bool partOfPath = false;
        private bool hovering = false;
        bool fadingOut = false;
        /// <summary>
        /// A pixel-space tile gets no hover overlay, and its path sprite is the single Pixel sprite
        /// drawn in white above the tile instead of a directional arrow below it.
        /// </summary>
        public bool pixelSpace;

        private GameObject mineObj = null;
        private GameObject gasObj = null;
        private GameObject spikesObj = null;
        /// <summary>
        /// Instantiated on the first call to SetLethalSkullShown and then only toggled active after
        /// that.
        /// </summary>
        private GameObject lethalSkull;

        SpriteRenderer spriteRenderer;
        /// <summary>
        /// Exists only when pixelSpace is false, because Start creates it only in that case.
        /// </summary>
        SpriteRenderer overlayTile;

        private SpriteRenderer pathSprite;

        /// <summary>
        /// Cached here so that Start can copy the renderer's sprite, flips and colour into the
        /// overlay tile.
        /// </summary>
        void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();


        }

        /// <summary>
        /// Gas placed at start uses immediate, which jumps its animator straight to the idle state.
        /// Mines placed at start skip the landing sound.
        /// </summary>
        void Start()
        {
            if (!pixelSpace)
            {
                CreateOverlayTile();
            }
            if (spawnGasOnStart)
            {
                SpawnGas(GridManager.instance.GasPrefab, immediate: true);
            }
            if (spawnMineOnStart)
            {
                LayMine(doEffects: false);
            }
        }

        void Update()
        {
            // While paused, the overlay, the fade and the pulse all freeze in their current state.
            if (InGameOptions.Paused)
            {
                return;
            }

            UpdateOverlayTile();

            if (!Disabled)
            {
                // Set by Hide. Each frame the colour moves a fraction deltaTime*2 of the remaining
                // distance toward transparent black. At 60 fps that is about 3.3% per frame, so
                // the alpha approaches zero but does not reach it exactly.
                if (fadingOut)
                {
                    spriteRenderer.color = Color.Lerp(spriteRenderer.color, new Color(0f, 0f, 0f, 0f), Time.deltaTime * 2f);
                }
                else if (occupyingUnit != null && occupyingUnit.IsFriendly && (occupyingUnit.WaitingOnAttack || occupyingUnit.WaitingOnMove))
                {
                    Color normal = occupyingUnit.WaitingOnAttack ? attackTileColor : movementTileColor;
                    Color flash = occupyingUnit.WaitingOnAttack ? attackBlockedTileColor : movementBlockedTileColor;
                    // The sine runs at 6 radians per second and is mapped to the range 0..1, so
                    // one full cycle between the normal and blocked colour takes about 1.05
                    // seconds.
                    spriteRenderer.color = Color.Lerp(normal, flash, (Mathf.Sin(Time.timeSinceLevelLoad * 6f) + 1f) * 0.5f);
                }
            }
        }

        /// <summary>
        /// Copies this tile's footstep sound onto a unit entering its trigger, but only when
        /// UnitManager exists and the battle has ended.
        /// </summary>
        void OnTriggerEnter2D(Collider2D other)
        {
            // Hack fix
            if (UnitManager.instance && UnitManager.instance.BattleEnded)
            {
                Unit unit = other.GetComponent<Unit>();
                if (unit != null)
                {
                    unit.anim.footstepSound = footstepSound;
                }
            }
        }

        /// <summary>
        /// While a skull is being placed, an empty tile shows the Putdown cursor and an occupied
        /// tile shows Default. Otherwise Putdown is offered only for movement tiles that are
        /// neither fading nor disabled, and Attack tiles fall back to the base cursor.
        /// </summary>
        public override CursorType GetInteractionType()
        {
            if (PlacingSkull())
            {
                if (occupyingUnit != null)
                {
                    return CursorType.Default;
                }
                return CursorType.Putdown;
            }
            else if (currentMode == Mode.Movement && !fadingOut && !Disabled)
            {
                return CursorType.Putdown;
            }
            return base.GetInteractionType();
        }

        /// <summary>
        /// Skull placement is checked first and ignores clickable, so any empty tile accepts the
        /// skull. Otherwise only clickable tiles in Movement or Attack mode act, and every other
        /// mode ignores the click.
        /// </summary>
        public override void OnCursorSelectStart()
        {
            if (PlacingSkull())
            {
                if (occupyingUnit == null)
                {
                    SkullUnit skull = GetSkull();
                    skull.Place();
                }
            }
            else if (clickable)
            {
                switch (currentMode)
                {
                    case Mode.Movement:
                        AudioController.Instance.PlaySound("tap");
                        UnitManager.instance.activeUnit.MoveTo(this, false);
                        break;
                    case Mode.Attack:
                        AudioController.Instance.PlaySound("tap");
                        UnitManager.instance.activeUnit.Attack(this);
                        break;
                }
            }
        }

        /// <summary>
        /// Plays the tap sound only mid-battle, throttled to once per 0.05 seconds with a random
        /// pitch from 0.9 to 1.1. Entering a gas tile in Movement mode shows the lethal-move skull.
        /// </summary>
        public override void OnCursorEnter()
        {
            if (enabled)
            {
                if (UnitManager.instance && UnitManager.instance.BattleStarted && !UnitManager.instance.BattleEnded)
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("tap", 0.05f, CustomRandom.RandomBetween(0.9f, 1.1f));
                }
                GetComponent<SpriteRenderer>().sprite = mouseOverSprite;
                if (currentMode == Mode.Movement && HasGas)
                {
                    SetLethalSkullShown(true);
                }
                hovering = true;
            }

        }

        /// <summary>
        /// Runs without the enabled check used on enter. It always restores the default sprite and
        /// hides the skull, creating the skull object if it does not exist yet.
        /// </summary>
        public override void OnCursorExit(bool wasDragOff)
        {
            GetComponent<SpriteRenderer>().sprite = defaultSprite;
            SetLethalSkullShown(false);
            hovering = false;
        }

        /// <summary>
        /// Precondition: when partOfPath is true, this tile must be in path, since its neighbours
        /// are found with IndexOf. Both ends get Filled; the second-to-last tile gets an End or
        /// EndCorner piece pointing at the destination; the other tiles get straight or corner
        /// pieces. Neighbour indices are clamped at the ends of the list. In the three-tile path
        /// [A, B, C], B has index 1, which equals Count-2, so B gets an end piece toward C.
        /// </summary>
        public void ShowAsPartOfPath(bool partOfPath, List<GridSpace> path)
        {
            if (this.partOfPath != partOfPath)
            {
                this.partOfPath = partOfPath;
                if (partOfPath)
                {
                    GridSpace nextSpace = path[Mathf.Min(path.Count - 1, path.IndexOf(this) + 1)];
                    GridSpace prevSpace = path[Mathf.Max(0, path.IndexOf(this) - 1)];
                    // Horizontal at rotation 0 is the default; it is kept for middle tiles whose
                    // neighbours share a row.
                    GridManager.MovementPathSprite sprite = GridManager.MovementPathSprite.Horizontal;
                    float rotation = 0;
                    bool flipX = false;
                    bool flipY = false;

                    if (pixelSpace)
                    {
                        sprite = GridManager.MovementPathSprite.Pixel;
                    }
                    else if (path.IndexOf(this) == path.Count - 1 || path.IndexOf(this) == 0)
                    {
                        sprite = GridManager.MovementPathSprite.Filled;
                    }
                    else if (path.IndexOf(this) == path.Count - 2)
                    {
                        // When prev and next differ in both x and y, the path turns at this tile,
                        // so a corner piece is needed.
                        if (prevSpace.x != nextSpace.x && prevSpace.y != nextSpace.y)
                        {
                            rotation = GetCornerRotation(prevSpace, nextSpace);

                            // Two diagonal cases override GetCornerRotation with a flipped sprite.
                            // For example, prev (2,3) and next (1,2) give rotation 90 with flipX.
                            if (prevSpace.x > nextSpace.x && prevSpace.y > nextSpace.y)
                            {
                                rotation = 90;
                                flipX = true;
                            }
                            if (prevSpace.x < nextSpace.x && prevSpace.y < nextSpace.y)
                            {
                                rotation = -90;
                                flipX = true;
                            }
                            sprite = GridManager.MovementPathSprite.EndCorner;
                        }
                        else
                        {
                            // A straight end piece points toward next, and "up" (next.y > y) keeps
                            // rotation 0. For example, next at (x+1, y) gives -90, and next at (x,
                            // y-1) gives 180.
                            if (nextSpace.x > x)
                            {
                                rotation = -90;
                            }
                            else if (nextSpace.x < x)
                            {
                                rotation = 90;
                            }
                            else if (nextSpace.y < y)
                            {
                                rotation = 180;
                            }
                            sprite = GridManager.MovementPathSprite.End;
                        }
                    }
                    else
                    {
                        if (prevSpace.x != nextSpace.x && prevSpace.y != nextSpace.y)
                        {
                            rotation = GetCornerRotation(prevSpace, nextSpace);
                            sprite = GridManager.MovementPathSprite.Corner;
                        }
                        else if (nextSpace.x == x)
                        {
                            sprite = GridManager.MovementPathSprite.Vertical;
                        }
                    }

                    SetPathSprite(GridManager.instance.GetMovementPathSprite(sprite));
                    pathSprite.transform.localEulerAngles = new Vector3(0f, 0f, rotation);
                    pathSprite.flipX = flipX;
                    pathSprite.flipY = flipY;


                }
                else
                {
                    SetPathSprite(null);
                }
            }
        }

        /// <summary>
        /// Maps the diagonal between prev and next to a rotation. For example, prev (0,1) and next
        /// (1,0) have smaller x and larger y, so the result is -90. The case where prev is greater
        /// in both x and y falls through to 0.
        /// </summary>
        private float GetCornerRotation(GridSpace prevSpace, GridSpace nextSpace)
        {
            if (prevSpace.x < nextSpace.x && prevSpace.y > nextSpace.y)
            {
                return -90;
            }
            else if (prevSpace.x > nextSpace.x && prevSpace.y < nextSpace.y)
            {
                return 90;
            }
            else if (prevSpace.x < nextSpace.x && prevSpace.y < nextSpace.y)
            {
                return 180;
            }
            return 0;
        }

        /// <summary>
        /// In Attack mode, while the unit is still choosing where to move and cannot hit this tile
        /// from where it stands, this previews the path to the space returned by
        /// GetMoveThenAttackPosition. Nothing is drawn if that space is null.
        /// </summary>
        public void UpdateShowPath()
        {
            if (currentMode == Mode.Movement)
            {
                GridManager.instance.ShowMovementPathToSpace(this);
            }

            if (currentMode == Mode.Attack)
            {
                if (UnitManager.instance != null)
                {
                    Unit activeUnit = UnitManager.instance.activeUnit;
                    if (activeUnit != null)
                    {
                        if (activeUnit.SelectingMoveSpace && !activeUnit.SpaceAttackableFromCurrentPosition(this))
                        {
                            GridSpace earliestMoveSpace = UnitManager.instance.activeUnit.GetMoveThenAttackPosition(this);
                            if (earliestMoveSpace != null)
                            {
                                GridManager.instance.ShowMovementPathToSpace(earliestMoveSpace);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On first use, creates a child renderer at the tile's origin on the same sorting layer,
        /// one order above the tile for pixel space and one below otherwise. Its colour is fixed at
        /// creation. Passing null blanks the sprite but keeps the object.
        /// </summary>
        private void SetPathSprite(Sprite sprite)
        {
            if (pathSprite == null)
            {
                GameObject obj = new GameObject("Path Sprite");
                obj.transform.SetParent(transform);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;
                obj.transform.localRotation = Quaternion.identity;
                pathSprite = obj.AddComponent<SpriteRenderer>();
                pathSprite.sortingLayerName = GetComponent<SpriteRenderer>().sortingLayerName;
                pathSprite.sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + (pixelSpace ? 1 : -1);
                pathSprite.color = pixelSpace ? Color.white : GridManager.instance.movementBlockedTileColor;
            }

            pathSprite.sprite = sprite;
        }

        public void Activate(Mode mode)
        {
            if (hasSpikes && UnitManager.instance.enabled) // Not placing units
            {
                SpawnSpikes();
                return;
            }
            else
            {
                switch (mode)
                {
                    case Mode.Attack:
                        GetComponent<SpriteRenderer>().color = attackTileColor;
                        break;
                    case Mode.Movement:
                        GetComponent<SpriteRenderer>().color = movementTileColor;
                        break;
                    case Mode.ShowEnemyRange:
                        GetComponent<SpriteRenderer>().color = attackBlockedTileColor;
                        break;
                    case Mode.ShowAllEnemyRange:
                        {
                            // The all-enemies view uses the attack-blocked colour at alpha 0.3,
                            // fainter than the single-enemy range.
                            Color color = attackBlockedTileColor;
                            color.a = 0.3f;
                            spriteRenderer.color = color;
                        }
                        break;
                }
            }
            currentMode = mode;
            // Only ShowEnemyRange makes the tile unclickable. ShowAllEnemyRange stays clickable,
            // but clicks in that mode still do nothing.
            if (mode == Mode.ShowEnemyRange)
            {
                clickable = false;
            }
            else
            {
                clickable = true;
            }
            // Runs last so the disabled dimming overrides whatever colour the switch chose.
            SetDisabledColor();
        }

        /// <summary>
        /// Keeps the current RGB and forces alpha to 0.1, so it must run after the colour is set.
        /// </summary>
        void SetDisabledColor()
        {
            if (Disabled)
            {
                clickable = false;
                Color color = spriteRenderer.color;
                spriteRenderer.color = new Color(color.r, color.g, color.b, 0.1f);
            }
        }

        /// <summary>
        /// Marks the tile as out of reach. Movement uses the movement-blocked colour, and any other
        /// mode uses the attack-blocked colour.
        /// </summary>
        public void Deactivate(Mode mode)
        {
            Deactivate();
            GetComponent<SpriteRenderer>().color = (mode == Mode.Movement) ? movementBlockedTileColor : attackBlockedTileColor;
            SetDisabledColor();
        }

        /// <summary>
        /// Also restores the default sprite, which removes the hover sprite even if the cursor is
        /// still over the tile. The hovering flag is left as it was.
        /// </summary>
        public void Deactivate()
        {
            GetComponent<SpriteRenderer>().color = deactivatedColor;
            GetComponent<SpriteRenderer>().sprite = defaultSprite;
            clickable = false;
            currentMode = Mode.None;
        }

        /// <summary>
        /// Starts the colour fade in Update and blocks clicks. currentMode is left unchanged, so
        /// the Putdown cursor is withheld only through the fadingOut check.
        /// </summary>
        public void Hide()
        {
            fadingOut = true;
            clickable = false;
        }

        /// <summary>
        /// Four-way adjacency that also counts the tile itself. For example, (3,4) is adjacent to
        /// (3,5) and to (3,4), but not to the diagonal (4,5).
        /// </summary>
        public bool IsAdjacentTo(GridSpace other)
        {
            return (Mathf.Abs(other.x - x) <= 1 && other.y == y) || (Mathf.Abs(other.y - y) <= 1 && other.x == x);
        }

        /// <summary>
        /// Checks right, left, up and down in that order, and drops neighbours that fall outside
        /// the grid bounds.
        /// </summary>
        public List<GridSpace> GetAdjacentSpaces()
        {
            List<GridSpace> spaces = new List<GridSpace>();
            if (GridManager.instance.WithinBounds(x + 1, y))
            {
                spaces.Add(GridManager.instance.grid[x + 1, y]);
            }
            if (GridManager.instance.WithinBounds(x - 1, y))
            {
                spaces.Add(GridManager.instance.grid[x - 1, y]);
            }
            if (GridManager.instance.WithinBounds(x, y + 1))
            {
                spaces.Add(GridManager.instance.grid[x, y + 1]);
            }
            if (GridManager.instance.WithinBounds(x, y - 1))
            {
                spaces.Add(GridManager.instance.grid[x, y - 1]);
            }
            return spaces;
        }

        /// <summary>
        /// Also true when other is this same tile.
        /// </summary>
        public bool IsColinearWith(GridSpace other)
        {
            return other.x == x || other.y == y;
        }

        public void OnStepPast()
        {
            if (HasGas)
            {
                GasSteppedAnimation();
            }
        }

        /// <summary>
        /// The skull is placed at the tile's position but is not parented to the tile.
        /// </summary>
        private void SetLethalSkullShown(bool shown)
        {
            if (lethalSkull == null)
            {
                lethalSkull = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/LethalMovementSkull"));
                lethalSkull.transform.position = transform.position;
            }
            lethalSkull.SetActive(shown);
        }

        public void ClearSpikes()
        {
            Destroy(spikesObj);
        }

        /// <summary>
        /// The hasSpikes and spikesObj checks stop the spikes being spawned twice on this tile. The
        /// spike sound is throttled to once per 0.2 seconds across tiles.
        /// </summary>
        void SpawnSpikes()
        {
            if (hasSpikes && spikesObj == null)
            {
                AudioController.Instance.PlaySoundAtLimitedFrequency("Hardcore_Spikes", 0.2f);
                spikesObj = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/Environment/HardcoreSpikes"));
                spikesObj.transform.position = transform.position;
            }
        }

        /// <summary>
        /// Does nothing if gas is already present. The prefab must have child objects named
        /// gascloud_3 and gascloud_1 and an Animator. Their sort orders are set 50 below and 50
        /// above the tile's sort order.
        /// </summary>
        public void SpawnGas(GameObject gasPrefab, bool immediate = false)
        {
            if (!HasGas)
            {
                gasObj = Instantiate(gasPrefab);
                gasObj.transform.Find("gascloud_3").GetComponent<SpriteRenderer>().sortingOrder = GridManager.GetSortOrder(transform) - 50;
                gasObj.transform.Find("gascloud_1").GetComponent<SpriteRenderer>().sortingOrder = GridManager.GetSortOrder(transform) + 50;
                gasObj.transform.position = transform.position;

                if (immediate)
                {
                    gasObj.GetComponent<Animator>().Play("poisongas_idle");
                }
            }
        }

        /// <summary>
        /// Assumes gas exists; OnStepPast checks HasGas before calling this.
        /// </summary>
        public void GasSteppedAnimation()
        {
            gasObj.GetComponent<Animator>().SetTrigger("walkpast");
        }

        /// <summary>
        /// Fires the clear animation and destroys the gas after 1 second, or at once when immediate
        /// is true.
        /// </summary>
        public void ClearGas(bool immediate = false)
        {
            if (HasGas)
            {
                gasObj.GetComponent<Animator>().SetTrigger("clear");
                Destroy(gasObj, immediate ? 0f : 1f); // wait for fade out anim
                gasObj = null;
            }
        }

        /// <summary>
        /// The pixel map battle scene loads the prefab with the _Pixel suffix. The mine is mirrored
        /// horizontally at random.
        /// </summary>
        public void LayMine(bool doEffects = true)
        {
            if (!HasMine)
            {
                if (doEffects)
                {
                    AudioController.Instance.PlaySound("Skateboard_Land");
                }

                string mineResource = "Prefabs/FlashbackSurvivor/GridMine";
                if (SceneLoader.CurrentScene == "flashback_survivor_map_battle")
                {
                    mineResource += "_Pixel";
                }
                mineObj = Instantiate(Resources.Load<GameObject>(mineResource));
                mineObj.transform.SetParent(transform.parent); // make sure mines dont get affected by unit sorter
                mineObj.transform.position = transform.position;
                mineObj.transform.localScale = new Vector2(CustomRandom.Bool() ? -1 : 1, 1);
            }
        }

        public void ClearMine()
        {
            if (HasMine)
            {
                Destroy(mineObj);
                mineObj = null;
            }
        }

        /// <summary>
        /// Removes the mine, spawns the explosion, then fades out gas on every space returned by
        /// GetSpacesInCross(this, 1). The clear sound plays once, and only if at least one of those
        /// spaces had gas.
        /// </summary>
        public void ExplodeMine()
        {
            ClearMine();
            Explode();
            bool clearingGas = false;
            foreach (GridSpace space in GridManager.instance.GetSpacesInCross(this, 1))
            {
                if (space.HasGas)
                {
                    clearingGas = true;
                }
                space.ClearGas();
            }

            if (clearingGas)
            {
                AudioController.Instance.PlaySound("Vurm_ToxicGas_Clear");
            }
        }

        /// <summary>
        /// The explosion object destroys itself after 5 seconds. If the occupant has a
        /// RecursiveSortingOrder in its children, the explosion is sorted 10 above it.
        /// </summary>
        public void Explode()
        {
            GameObject expl = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/Explosion"));
            expl.transform.position = transform.position;
            Destroy(expl, 5);

            if (occupyingUnit != null)
            {
                RecursiveSortingOrder sortOrder = occupyingUnit.GetComponentInChildren<RecursiveSortingOrder>();
                if (sortOrder != null)
                {
                    expl.GetComponent<RecursiveRendererSort>().sortOrder = sortOrder.SortingOrder + 10;
                }
            }
        }

        /// <summary>
        /// Returns the first living team member that has a SkullUnit component. The lambda's x is
        /// its own parameter and does not refer to the grid coordinate field.
        /// </summary>
        SkullUnit GetSkull()
        {
            return UnitManager.instance.team.Find(x => x != null && !x.IsDead && x.GetComponent<SkullUnit>()) as SkullUnit;
        }

        /// <summary>
        /// Called on every cursor query and click, so the team is searched each time.
        /// </summary>
        bool PlacingSkull()
        {
            SkullUnit skull = GetSkull();
            if (skull != null && skull.IsPlacing)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a copy of the tile renderer on the Default layer at sorting order -1000. It stays
        /// hidden until UpdateOverlayTile enables it.
        /// </summary>
        void CreateOverlayTile()
        {
            GameObject overlayObj = new GameObject();
            overlayObj.transform.SetParent(transform);
            overlayObj.transform.localScale = Vector2.one;
            overlayObj.transform.localPosition = Vector2.zero;
            overlayObj.transform.localRotation = Quaternion.identity;

            overlayTile = overlayObj.AddComponent<SpriteRenderer>();
            overlayTile.flipX = spriteRenderer.flipX;
            overlayTile.flipY = spriteRenderer.flipY;
            overlayTile.sprite = spriteRenderer.sprite;
            overlayTile.color = spriteRenderer.color;
            overlayTile.sortingLayerName = "Default";
            overlayTile.sortingOrder = -1000;
        }

        /// <summary>
        /// While the tile is clickable and hovered, the overlay copies the tile's current sprite
        /// and colour each frame at alpha 0.15.
        /// </summary>
        void UpdateOverlayTile()
        {
            if (overlayTile != null)
            {
                overlayTile.enabled = (clickable && hovering);

                if (overlayTile.enabled)
                {
                    overlayTile.color = spriteRenderer.color;
                    overlayTile.color = new Color(overlayTile.color.r, overlayTile.color.g, overlayTile.color.b, 0.15f);
                    overlayTile.sprite = spriteRenderer.sprite;
                }
            }
        }
    }
}
