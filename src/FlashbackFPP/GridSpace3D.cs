/*
 * A cursor target that wraps the 2D GridSpace on the same object and forwards enter, exit and
 * select to it. Outside combat, when UnitManager is absent, hovering within 13 units plays a tap
 * sound and clicking walks the player's unit to this space. In combat, hovering over an occupied
 * space examines its unit.
 */
using UnityEngine;
using FlashbackSurvivor;

namespace FlashbackFPP
{
    public class GridSpace3D : Interactable3D
    {
        private GridSpace gridSpace2D;

        private void Awake()
        {
            this.gridSpace2D = GetComponent<GridSpace>();
        }

        public override void OnCursorEnter()
        {
            // The tap only plays outside combat and when the player is closer than 13 units, with
            // a random pitch from 0.9 to 1.1.
            if (UnitManager.instance == null && Vector3.Distance(FirstPersonController.instance.transform.position, transform.position) < 13f)
            {
                AudioController.Instance.PlaySoundAtLimitedFrequency("tap", 0.05f, CustomRandom.RandomBetween(0.9f, 1.1f), 0.1f);
            }

            this.gridSpace2D.OnCursorEnter();

            if(UnitManager.instance != null && this.gridSpace2D != null && this.gridSpace2D.occupyingUnit != null)
            {
                UnitManager.instance.ExamineUnit(this.gridSpace2D.occupyingUnit);
            }
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            this.gridSpace2D.OnCursorExit(wasDragOff);
        }

        public override void OnCursorSelectStart()
        {
            if (UnitManager.instance == null)
            {
                // The click is ignored while the controller is MoveLocked or the unit is still
                // Moving, so clicks during a walk are not queued.
                if (!FirstPersonController.instance.MoveLocked)
                {
                    PlayerUnit3D unit = FirstPersonController.instance.GetComponentInChildren<PlayerUnit3D>();
                    if (!unit.Moving)
                    {
                        unit.MoveTo(GetComponent<GridSpace>());
                    }
                }
            }
            else
            {
                this.gridSpace2D.OnCursorSelectStart();
            }
        }
    }
}
