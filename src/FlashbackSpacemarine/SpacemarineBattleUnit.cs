/*
 * A player battle unit that takes its unit info from the saved spacemarine data and stays active
 * only once the spacemarine flashback has started. After each chosen move it tracks focus: a move
 * with gainFocus turns focus on, and any other move turns it off.
 */
using FlashbackSorceress;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineBattleUnit : PlayerBattleUnit
    {
        [Header("Spacemarine")]
        [SerializeField] private List<BattleMoveData> focusedMoves;
        [SerializeField] private List<BattleMoveData> unfocusedMoves;

        private bool focused;

        protected override void Start()
        {
            base.Start();

            info = GameData.SpacemarineData.RPGUnitInfo;
            SetFocused(false);

            gameObject.SetActive(GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted));
        }

        protected override IEnumerator WaitForMove()
        {
            yield return StartCoroutine(base.WaitForMove());
            // Runs after the base wait finishes and reads the currentMove that the wait left set.
            HandleFocus(currentMove);
        }

        private void SetFocused(bool focused)
        {
            this.focused = focused;
        }

        private void HandleFocus(BattleMoveData move)
        {
            if (!focused && move.gainFocus)
            {
                SetFocused(true);
            }

            if (focused && !move.gainFocus)
            {
                SetFocused(false);
            }
        }
    }
}
