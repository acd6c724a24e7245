/*
 * Draws a health bar for one unit that is hidden at the start of each unpaused frame and shown
 * again only when a rule in Update calls for it. InstantiateHealthBar loads the prefab, and
 * AssignUnit parents the bar under a unit. From then on, Update reads that unit's stats and
 * UnitManager's turn and active-unit state. Friendly units show their bar for a short time after
 * losing health during the enemy turn. Targetable enemies show health or a damage preview when the
 * focused space, a piercing attack or an attack chain reaches them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSurvivor {
    public class UnitHealthBar : MonoBehaviour {
        [SerializeField]
        private GameObject barParent;
        [SerializeField]
        private float maxScale;
        [SerializeField]
        private GameObject lethalIcon;
        [SerializeField]
        private Transform topLayer;
        [SerializeField]
        private Transform bottomLayer;

        // Assigned unit
        private Unit assignedUnit;
        /// <summary>
        /// Health read on the last unpaused frame. A drop below it during the enemy turn starts the
        /// friendly display timer.
        /// </summary>
        private int previousHealth;
        /// <summary>
        /// Seconds left to keep a friendly unit's bar visible. It counts down in Update and is
        /// clamped to zero once it runs out.
        /// </summary>
        private float showHealthTimer;
        private const float SHOW_FRIENDLY_HEALTH_TIME = 2f;

        private const string PREFAB_PATH = "Prefabs/FlashbackSurvivor/UI/HealthBarUI";
        /// <summary>
        /// Scratch list rebuilt on each IsChainTarget call. It is also passed to CanChain, so that
        /// check can see the units already collected.
        /// </summary>
        private List<Unit> chainedUnits = new List<Unit>();

        public static void InstantiateHealthBar( Unit unit ) {
            // Sub-units get no bar of their own.
            if ( !unit.IsSubUnit ) {
                GameObject gameObject = GameObject.Instantiate( Resources.Load<GameObject>( PREFAB_PATH ) );
                UnitHealthBar healthBar = gameObject.GetComponent<UnitHealthBar>();
                healthBar.AssignUnit( unit );
            }
        }

        private void Update() {

            //Try to stop the units from flashing when the game is paused
            if ( InGameOptions.Paused ) {
                return;
            }

			// Hiding first means the bar shows on a frame only if a branch below calls ShowHealth
			// or ShowPotentialDamage. The paused return above leaves it as it was.
			barParent.SetActive(false);
			if (UnitManager.instance != null && UnitManager.instance.enabled){
                if ( assignedUnit.stats.unitId == "midriff" ) {
                    return;
                }

				if (assignedUnit.stats.isFriendly && UnitManager.instance.IsEnemyTurn){
					// A drop since the last frame restarts the timer. For example, going from 10
					// to 7 health keeps the bar up for the next 2 seconds.
					if (previousHealth > assignedUnit.stats.currentHealth && !assignedUnit.IsDead){
						showHealthTimer = SHOW_FRIENDLY_HEALTH_TIME;
					}
					if (showHealthTimer <= 0){
						showHealthTimer = 0;
					} else {
						ShowHealth();
					}
				}

				// Recorded every frame, so the comparison above sees only damage taken since the
				// previous unpaused frame.
				previousHealth = assignedUnit.stats.currentHealth;
				showHealthTimer -= Time.deltaTime;
				
				if (!assignedUnit.stats.isFriendly && !assignedUnit.IsDead && assignedUnit.CanTarget()){
					if (!UnitManager.instance.IsEnemyTurn && assignedUnit.currentSpace.IsCurrentFocus){
						ShowHealth();
					}

					Unit activeUnit = UnitManager.instance.activeUnit;
					if (activeUnit != null && activeUnit.stats.isFriendly){
						// Pierce and chain checks let the preview appear on units other than the
						// one on the hovered space.
						bool pierceTarget = IsPiercingTarget() || IsChainTarget();
						if (assignedUnit.currentSpace.currentMode == GridSpace.Mode.Attack || assignedUnit.currentSpace.currentMode == GridSpace.Mode.AttackDuringMovement || pierceTarget ){
							if (assignedUnit.currentSpace.IsCurrentFocus || pierceTarget ){
								// The preview subtracts the active friendly unit's AttackDamage
								// from this unit's health.
								ShowPotentialDamage(activeUnit.stats.AttackDamage);
							} else {
								ShowHealth();
							}
						}
					}
					
				}
			}
		}

		public void AssignUnit(Unit unit){
			assignedUnit = unit;
			transform.SetParent(unit.transform);
			Transform pointer = unit.transform.Find("SelectionPointer");
			if (pointer != null){
				// Placed 0.75 below the selection pointer, in the unit's local space.
				transform.localPosition = (Vector2) pointer.transform.localPosition + Vector2.down * 0.75f;
			} else {
				// Without a pointer this sits one unit above the unit's origin, as a local offset
				// under the unit.
				transform.localPosition = Vector2.up * 1f;
			}

			// Seeding with current health keeps the first Update from seeing a drop.
			previousHealth = assignedUnit.stats.currentHealth;
			barParent.SetActive(false);
		}

		private bool IsChainTarget(){
			if ( UnitManager.instance.activeUnit != null && UnitManager.instance.activeUnit.stats.AttackChaining ){
                GridSpace space = GridManager.instance.GetInteractingSpace();
                if ( space != null && space.occupyingUnit != null ) {
                    chainedUnits.Clear();
                    // The chain is grown from this bar's unit. If the hovered unit is in it, an
                    // attack there would reach this one.
                    CollectChainedUnits( assignedUnit );

                    if ( chainedUnits.Contains( space.occupyingUnit ) ) {
                        return true;
                    }
                }
			} 
            return false;
		}

        /// <summary>
        /// Depth-first walk. Each unit is added before its neighbours are checked, and a neighbour
        /// is followed only when it is an EnemyUnit whose CanChain accepts the current list.
        /// </summary>
        private void CollectChainedUnits( Unit currentUnit ) {
            chainedUnits.Add( currentUnit );
            List<Unit> adjacentUnits = GridManager.instance.GetAdjacentUnitsToSpace( currentUnit.currentSpace );
            foreach ( Unit unit in adjacentUnits ) {
                if ( unit is EnemyUnit && ( unit as EnemyUnit ).CanChain( chainedUnits ) ) {
                    CollectChainedUnits( unit );
                }
            }
        }

		private bool IsPiercingTarget(){
            GridSpace space = GridManager.instance.GetInteractingSpace();
			if ( space != null && space.occupyingUnit != null){
				// True when the hovered unit reports this bar's unit as its piercing target for
				// the active unit.
				return assignedUnit == space.occupyingUnit.GetPiercingTarget( UnitManager.instance.activeUnit );
			}
			return false;
		}

		private void ShowHealth(){
			barParent.SetActive(true);
			SetLethalShown(false);
			ScaleBar(topLayer, assignedUnit.stats.currentHealth, assignedUnit.stats.MaxHealth);
			ScaleBar(bottomLayer, assignedUnit.stats.currentHealth, assignedUnit.stats.MaxHealth);
		}

		private void ShowPotentialDamage(int potentialDamage){
			barParent.SetActive(true);
			// Lethal when the damage reaches or exceeds current health, e.g. 3 health against 3
			// damage. In that case both layers are hidden and only the icon shows.
			SetLethalShown(assignedUnit.stats.currentHealth - potentialDamage <= 0);
			// The top layer shows health after the hit and the bottom layer shows current health,
			// so the gap between them is the damage.
			ScaleBar(topLayer, assignedUnit.stats.currentHealth - potentialDamage, assignedUnit.stats.MaxHealth);
			ScaleBar(bottomLayer, assignedUnit.stats.currentHealth, assignedUnit.stats.MaxHealth);
		}

		private void SetLethalShown(bool shown){
			lethalIcon.SetActive(shown);
			topLayer.gameObject.SetActive(!shown);
			bottomLayer.gameObject.SetActive(!shown);
		}

		private void ScaleBar(Transform bar, int currentHealth, int maxHealth){
			// The ratio is clamped at zero so overkill never gives a negative scale. For example,
			// 5 of 20 health with maxScale 2 gives a height of 0.5. Both bars take their width
			// from topLayer.
			float healthNormalized = Mathf.Max(0, ((float) currentHealth) / maxHealth);
			Vector2 barScale = new Vector2(topLayer.localScale.x, this.maxScale * healthNormalized);
			bar.localScale = barScale;
		}
    }
}
