/*
 * A clickable end-turn control that skips the player's turn when pressed. Every unpaused frame it
 * slides to its secondary position while a turn can be ended, and back otherwise. Both behaviours
 * use the rule in ShowButton, so a press while the button is away does nothing.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class EndTurnButton : InteractableObject
    {
        [SerializeField] private SecondaryPosition position;
        
        public override int GetPriority()
        {
            return 11;
        }

        public override void OnCursorEnter()
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency("Shop_MouseOver", 0.1f, 1f, 1f, string.Empty);
            // Raised while hovered; OnCursorExit drops it to -10.
            GetComponent<RecursiveRendererSort>().SetSortingOrder(10);
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            GetComponent<RecursiveRendererSort>().SetSortingOrder(-10);
        }

        public override void OnCursorSelectStart()
        {
            ButtonPress();
        }

        private void ButtonPress()
        {
            if (ShowButton())
            {
                AudioController.Instance.PlaySound("Shop_MouseOver");
                AudioSource source = AudioController.Instance.PlaySound("Kitchen_PieIn");
                source.panStereo = 0.5f;
                UnitManager.instance.SkipPlayerTurn();
            }
        }

        private bool ShowButton()
        {
            // All four conditions must hold; during a reverse, for example, the button cannot be
            // used even on the player's turn.
            return
                !UnitManager.instance.IsEnemyTurn // out of the enemy turn
                && UnitManager.instance.BattleStarted // battle is active
                && !UnitManager.instance.EnemyTeamDestroyed // there are still enemies to defeat
                && !(TurnTracker.instance != null && TurnTracker.instance.Reversing); // not reversing backwards
        }

        private void Update()
        {
            if(InGameOptions.Paused)
                return;
            
            if (ShowButton())
                position.GoToSecondaryPosition();
            else
                position.GoToOriginalPosition();
        }
    }
}
