/*
 * Watches executed instructions, and when the entity with id Sdo punches within 2.75 units of the
 * dummy, runs a short glitch sequence. The sequence swaps the arm, force-pauses the game panel,
 * plays the giant head animation and completes the puzzle.
 */
using FlashbackFighter;
using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    public class SadoPuzzleSequencer : CodePuzzleSequencer
    {
        [Header("Sado Sequence")]
        [SerializeField]
        private FighterController sado;

        [SerializeField]
        private FighterController dummy;
        [SerializeField]
        private GameObject regularArm;
        [SerializeField]
        private GameObject specterArm;
        [SerializeField]
        private Animation giantHeadAnim;

        public override void OnInstructionExecuted(CodeInstruction instruction)
        {
            // Base handling runs first, so the glitch check adds to it rather than replacing it.
            base.OnInstructionExecuted(instruction);

            // The distance is measured between the world positions of the two fighters.
            if (instruction.entity.id == "Sdo" && instruction.verb == Verb.Punch && Vector2.Distance(sado.transform.position, dummy.transform.position) < 2.75f)
            {
                StartCoroutine(GlitchOutSequence());
            }
        }

        private IEnumerator GlitchOutSequence()
        {
            // From the force pause to completion, the waits add up to 0.15 + 0.1 + 0.75 = 1 s.
            AudioController.Instance.ClearSFXMixing();

            AudioController.Instance.PlaySound("glitch");
            FPPCodeCameraController.instance.Effects.GlitchScreen(0.1f);
            FPPCodeCameraController.instance.GetComponent<OLDTVScreen>().staticMagnetude = 0.5f;
            regularArm.SetActive(false);
            specterArm.SetActive(true);
            AudioController.Instance.PlaySound("tvglitch");
            GamePanel.instance.ForcePaused(true);
            yield return new WaitForSeconds(0.15f);

            FPPCodeCameraController.instance.Effects.GlitchScreen(1f);
            giantHeadAnim.Play();
            yield return new WaitForSeconds(0.1f);

            AudioController.Instance.PlaySound("Sado_NoHit");
            yield return new WaitForSeconds(0.75f);
            PuzzleScene.instance.SetPuzzleCompleted();
            yield break;
        }
    }
}
