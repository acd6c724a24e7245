/*
 * A player-side battle unit that loads its stats from saved party data and runs its turn as a
 * coroutine. It opens the move menu and item panel, waits for OnMoveSelected and, where needed,
 * OnTargetSelected to fill in the move and targets, then uses the move and waits for its animation
 * to finish casting. SkipTurn cuts the waits short, and a SpecialBattleSequencer on the battle
 * manager can replace the usable move list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class PlayerBattleUnit : BattleUnit
    {
        [Header("Player"), SerializeField]
        private SpriteRenderer itemSprite;

        public int partyIndex;

        private bool skipThisTurn;

        /// <summary>
        /// True once a move is set but no targets are, the window in which OnTargetSelected has yet
        /// to run.
        /// </summary>
        public bool ChoosingTargets { get { return currentMove != null && currentTargets == null; } }
        public override bool CleanupWhenDead { get { return false; } }

        protected override void Start()
        {
            // The unit stays active only if party data holds an entry at partyIndex and
            // SpacemarineFlashbackStarted is not met; e.g. with two stored entries, partyIndex 2
            // deactivates the object. Even when kept, the stored info replaces the inspector info
            // only if it is non-null and has a display name.
            base.Start();

            // Synch the party data
            if (GameData.SorceressData.partyData.Count > partyIndex && !GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted))
            {
                UnitInfo storedInfo = GameData.SorceressData.partyData[partyIndex];
                if (storedInfo != null && !string.IsNullOrEmpty(storedInfo.displayedName))
                {
                    info = storedInfo;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SkipTurn()
        {
            skipThisTurn = true;
        }

        List<BattleMoveData> GetUsableMoves()
        {
            SpecialBattleSequencer sequencer = BattleManager.instance.GetComponent<SpecialBattleSequencer>();
            if (sequencer != null)
            {
                return sequencer.GetUnitMoves(this);
            }

            return info.Moves;
        }

        protected override IEnumerator WaitForMove()
        {
            currentMove = null;
            currentTargets = null;

            // Display this unit
            BattleUI.instance.playerUI.ShowUnit(info);

            // Check if we are skipping
            if (!skipThisTurn)
            {
                // Play the ready animation
                anim.SetBool("ready", true);
                yield return new WaitForSeconds(0.5f);

                BattleUI.instance.playerUI.StartSelection(GetUsableMoves(), true);
                
                // Show items
                BattleUI.instance.itemPanel.SetEnabled(true);
                BattleUI.instance.itemPanel.ShowButton();
                
                // Either loop also ends when SkipTurn is called during selection.
                while (currentMove == null && !skipThisTurn)
                {
                    yield return new WaitForEndOfFrame();
                }
                // User and AOE moves get their targets in OnMoveSelected, so this loop passes at
                // once for them.
                while (currentTargets == null && !skipThisTurn)
                {
                    yield return new WaitForEndOfFrame();
                }

                yield return new WaitForSeconds(BASE_CRIT_CHANCE);
                
                BattleUI.instance.playerUI.EndSelection();
                yield return new WaitForSeconds(0.1f);
                
                // Start use move
                // Hide items
                BattleUI.instance.itemPanel.HideButton();
                if (currentMove != null)
                {
                    // Moves whose name contains Item skip the casting face.
                    if (!currentMove.name.Contains("Item"))
                    {
                        StartCoroutine(DoCastingFace());
                    }
                    BattleMoveAnimation move = UseMove(currentMove);
                    // UseMove may return null, in which case nothing is waited on.
                    while (move != null && move.casting)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
                yield return new WaitForSeconds(BASE_CRIT_CHANCE);
                // Return to the idle animation
                anim.SetBool("Channel", false);
                anim.SetBool("ready", false);
            }
            // Wait to show results
            yield return new WaitForSeconds(0.5f);

            // Stop any skipping
            skipThisTurn = false;
            // skipThisTurn is cleared only after the results pause, so a skip requested before
            // this turn starts applies to it and is then spent.
            moveHasHit = true;
        }

        public void OnMoveSelected(BattleMoveData move)
        {
            // Set the data
            currentMove = move;

            // Self-targeted moves target this unit
            if (currentMove.type == MoveType.User)
            {
                currentTargets = new List<BattleUnit>()
                {
                    this
                };
            }

            // Check if we can auto-set the target
            if (currentMove.type == MoveType.AOE)
            {
                // This assigns the battle manager's own enemy list, not a copy, so later changes
                // to that list show up in the targets.
                currentTargets = BattleManager.instance.EnemyUnits;
            }
        }

        public void OnTargetSelected(BattleUnit target)
        {
            currentTargets = new List<BattleUnit>()
            {
                target
            };
        }

        public void SetItemSprite(Sprite sprite)
        {
            itemSprite.sprite = sprite;
        }

        /// <summary>
        /// Damage numbers appear two units above the unit's position, and the face grimaces for
        /// 0.35 seconds before returning to Calm.
        /// </summary>
        protected override void HitEffect(int damage, bool crit)
        {
            // Do damage numbers
            HitAtPosition(damage, crit, (Vector2)transform.position + Vector2.up * 2f);
            StartCoroutine(DoGrimace());
        }

        IEnumerator DoCastingFace()
        {
            CharacterFace face = GetComponentInChildren<CharacterFace>();
            face.SetEmotion(CharacterFace.Emotion.Quiet);
            yield return new WaitForSeconds(1f);
            face.SetEmotion(CharacterFace.Emotion.Calm);
        }

        IEnumerator DoGrimace()
        {
            CharacterFace face = GetComponentInChildren<CharacterFace>();
            face.SetEmotion(CharacterFace.Emotion.Angry);
            yield return new WaitForSeconds(0.35f);
            face.SetEmotion(CharacterFace.Emotion.Calm);
        }
    }
}
