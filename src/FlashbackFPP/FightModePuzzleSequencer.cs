/*
 * Runs the fight-mode scene: in Start it collects the game entities' fightable enemies and starts
 * the butler's scripted exit. In Update it shows the fight UI while the punch block sits in a slot
 * and switches the code-block slot mode when fighting starts or stops.
 */
using UnityEngine;
using System.Collections;
using FlashbackPlatformer;
using System.Collections.Generic;

namespace FlashbackFPP
{
    public class FightModePuzzleSequencer : CodePuzzleSequencer
    {
        /// <summary>
        /// Doubles the base outro waits, for example 0.75 s becomes 1.5 s before the code panel
        /// hides.
        /// </summary>
        protected override float OutroSpeed {
            get {
                return 2.0f;
            }
        }

        [Header("Fight Mode")]
        [SerializeField]
        private CodeBlock punchBlock;
        [SerializeField]
        private GameObject fightUI;
        [SerializeField]
        private GameObject robe;
        [SerializeField]
        private GameObject robedButler;

        private bool wasFighting;

        /// <summary>
        /// Filled once in Start and never rebuilt.
        /// </summary>
        private List<FightableEnemy> fightableEnemies = new List<FightableEnemy>();

        protected override void Start()
        {
            base.Start();
            FindFightableEnemies();
            StartCoroutine(ButlerAppearance());
        }

        private void FindFightableEnemies() {
            foreach(GameEntity entity in GamePanel.instance.Entities) {
                // base.Start has just hidden the game panel, so inactive children are searched too.
                FightableEnemy fightable = entity.GetComponentInChildren<FightableEnemy>(true);
                if (fightable != null) {
                    fightableEnemies.Add(fightable);
                }
            }
        }

        /// <summary>
        /// Enemies destroyed since Start fail the Unity null check and are skipped.
        /// </summary>
        private bool IsFightMode()
        {
            foreach(FightableEnemy fightable in fightableEnemies) {
                if(fightable != null && fightable.Fighting) {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// The pause check is repeated here because the base check only returns from the base
        /// method.
        /// </summary>
        protected override void Update()
        {
            if (InGameOptions.Paused)
                return;

            base.Update();

            // Evaluated every frame, so the UI hides again as soon as the block leaves its slot.
            fightUI.SetActive(punchBlock.Completed && punchBlock.Slot != null);

            bool fightMode = IsFightMode();
            // The slot mode changes only on transitions: 1 when fighting starts and 0 when it
            // stops.
            if (fightMode && !wasFighting)
            {
                CodeBlocksManager.instance.SetSlotModeActive(1);
            }
            else if (!fightMode && wasFighting)
            {
                CodeBlocksManager.instance.SetSlotModeActive(0);
            }
            wasFighting = fightMode;
        }

        IEnumerator ButlerAppearance()
        {
            // Polls each frame until the robe's position lies within the game camera's frame, with
            // a margin of 0.
            yield return new WaitUntil(() => FPPGameCameraController.instance.PointIsWithinFrame(robe.transform.position, 0f));

            yield return new WaitForSeconds(0.4f);

            // The robe is swapped for the robed butler, which is told to walk away 0.4 s later.
            robe.SetActive(false);
            robedButler.SetActive(true);

            yield return new WaitForSeconds(0.4f);

            robedButler.GetComponentInChildren<Animator>().SetTrigger("walkaway");
        }
    }
}
