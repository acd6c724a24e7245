/*
 * Shows the target reticle each frame only while the cursor rests on an enabled grid space in an
 * attack mode that holds a non-friendly unit; otherwise it fades to transparent and shrinks to
 * zero.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class TargetReticle : MonoBehaviour
    {
        void Update()
        {
            if (InGameOptions.Paused) return;
            InteractableObject selection = Cursor.instance.CurrentInteractable;
            bool targeting = false;
            if(selection != null){
                GridSpace selectedSpace = selection.GetComponent<GridSpace>();
                if(selectedSpace != null && !selectedSpace.Disabled){
                    // Both the plain attack mode and attack during movement count.
                    bool attackMode = selectedSpace.currentMode == GridSpace.Mode.Attack || selectedSpace.currentMode == GridSpace.Mode.AttackDuringMovement;
                    bool enemyOccupied = selectedSpace.occupyingUnit != null && !selectedSpace.occupyingUnit.IsFriendly;
                    if(attackMode && enemyOccupied){
                        targeting = true;
                    }
                }
            }
            GetComponent<LerpAlpha>().intendedAlpha = targeting ? 1.0f : 0.0f;
            GetComponent<LerpScale>().Scale = targeting ? Vector2.one : Vector2.zero;
        }
    }
}
