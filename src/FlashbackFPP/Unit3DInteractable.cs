/*
 * Forwards cursor events from an enemy unit's 3D object to the GridSpace3D on the space the unit
 * occupies, so hovering or clicking the unit acts on its tile. When the unit has no current space,
 * the events are dropped.
 */
using UnityEngine;
using FlashbackSurvivor;

namespace FlashbackFPP
{
    public class Unit3DInteractable : Interactable3D
    {
        public override void OnCursorEnter()
        {
            GetGridSpace()?.OnCursorEnter();
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            GetGridSpace()?.OnCursorExit(wasDragOff);
        }

        public override void OnCursorSelectStart()
        {
            GetGridSpace()?.OnCursorSelectStart();
        }
        public override void OnCursorSelectEnd()
        {
            GetGridSpace()?.OnCursorSelectEnd();
        }

        private GridSpace3D GetGridSpace()
        {
            GridSpace gridSpace = GetComponent<EnemyUnit3D>().currentSpace;

            if (gridSpace != null)
            {
                return gridSpace.GetComponent<GridSpace3D>();
            }

            return null;
        }
    }
}
