/*
 * The base for objects inside the game panel, each looked up by its string id. Inactive and
 * ProcessInstruction are empty defaults here. SetPaused freezes or resumes behaviours, particles,
 * Animators and legacy Animation clips on this object and its children.
 */
using UnityEngine;
using TMPro;

namespace FlashbackFPP
{
    public class GameEntity : MonoBehaviour
    {
        [SerializeField]
        public string id;
        public bool doNotSetInactiveIntro = false;

        public virtual bool Inactive
        {
            get { return false; }
        }

        public virtual void ProcessInstruction(CodeInstruction instruction)
        {

        }

        public virtual void SetPaused(bool paused)
        {
            // GetComponentsInChildren includes this object's own components, so the entity
            // disables itself too. Speakers are interrupted on both pause and resume instead of
            // being disabled. Dialogue-bubble lerps, BattleUnits, TextMeshPro parts, sprite masks
            // and bubbles are left enabled, so text and bubbles keep working.
            foreach (MonoBehaviour comp in GetComponentsInChildren<MonoBehaviour>())
            {
                if (comp is DialogueSpeaker)
                {
                    DialogueSpeaker speaker = comp as DialogueSpeaker;
                    speaker.Interrupt(false);
                }
                else if ((comp is LerpPosition || comp is LerpScale) && comp.GetComponentInParent<DialogueBubble>())
                {
                    continue;
                }
                else if (comp is FlashbackSorceress.BattleUnit)
                {
                    continue;
                }
                else if (comp is TMP_SubMesh || comp is TMP_SubMeshUI)
                {
                    continue;
                }
                else if (comp is TextMeshPro || comp is SpriteMask || comp is DialogueBubble)
                {
                    continue;
                }
                else
                {
                    comp.enabled = !paused;
                }
            }

            foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
            {
                // Only systems that are playing get paused, and only paused ones resume, so
                // stopped systems stay stopped.
                if (paused && particle.isPlaying)
                {
                    particle.Pause();
                }
                else if (particle.isPaused)
                {
                    particle.Play();
                }
            }

            foreach (Animator anim in GetComponentsInChildren<Animator>())
            {
                // Resuming sets speed to 1, which overwrites any other speed an Animator had
                // before pausing.
                anim.speed = paused ? 0.0f : 1.0f;
            }

            foreach (Animation anim in GetComponentsInChildren<Animation>())
            {
                foreach (AnimationState animState in anim)
                {
                    animState.speed = paused ? 0.0f : 1.0f;
                }
            }
        }
    }
}
