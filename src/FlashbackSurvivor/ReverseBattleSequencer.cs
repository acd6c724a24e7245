/*
 * Runs the reverse battle. After base setup and the gore cheat replacement, it plays the incoming
 * distortion animation. It marks a gory death when a friendly unit lands a killing blow with at
 * most one enemy left. After combat it ramps up chromatic aberration, fades the music, zooms in
 * and completes the scene load.
 */
using System.Collections;
using UnityStandardAssets.ImageEffects;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class ReverseBattleSequencer : SceneSequencer
    {
        protected override void Start()
        {
            base.Start();
            ReplaceGoreCheat();
            camera.GetComponent<Animation>().Play("distortiontransition_2");
        }

        public override void OnTargetSelected(Unit selecting, Unit selected)
        {
            // Example: a friendly unit with AttackDamage 4 targeting a unit at 4 current health,
            // with at most one enemy left, sets the gorydeath animator bool.
            if (selecting.IsFriendly && UnitManager.instance.enemyTeam.Count <= 1 && selecting.stats.AttackDamage >= selected.stats.currentHealth)
            {
                selecting.anim.GetComponent<Animator>().SetBool("gorydeath", true);
            }
        }

        protected override IEnumerator PostCombatSequence()
        {
            StartCoroutine(ChromaticItUp());
            AudioController.Instance.FadeOutLoop(1f);
            camera.SetZoom(4f, 0.5f);
            yield return new WaitForSeconds(2.5f);
            camera.GetComponent<Animation>().Play("distortiontransition_1");
            yield return new WaitForSeconds(0.25f);
            SceneLoader.CompleteAsyncLoad();
        }

        /// <summary>
        /// Adds 10 per second of scaled time, about 27.5 over the 2.75 seconds before the load
        /// completes. The loop never exits on its own.
        /// </summary>
        private IEnumerator ChromaticItUp()
        {
            var vignetteEffect = SurvivorCameraController.instance.GetComponent<VignetteAndChromaticAberration>();
            while (true)
            {
                vignetteEffect.chromaticAberration += Time.deltaTime * 10f;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
