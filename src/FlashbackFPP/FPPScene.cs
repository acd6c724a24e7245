using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// Director of one 3D scene of the chapter. At the start it sets the scene's music and mixing
    /// and restores the room: a room already reached goes straight to its saved phase, otherwise it
    /// folds up and is marked reached. Each completed computer screen moves the room on a phase.
    /// </summary>
    public class FPPScene : MonoBehaviour
    {
        public static FPPScene instance;

        [SerializeField]
        protected FPPRoom room;
        [SerializeField]
        private string musicId;

        protected virtual void Awake()
        {
            instance = this;
        }

        protected virtual void Start()
        {
            AudioController.Instance.SetLoopMixing("FPPAudioMixer", "Main BGM");
            AudioController.Instance.SetSFXMixing("FPPAudioMixer", "Main SFX");
            if (!string.IsNullOrEmpty(musicId))
            {
                AudioController.Instance.SetLoop(musicId);
            }

            if (room != null)
            {
                FPPSceneState state = GameData.FPPData.GetCurrentSceneState();
                if (state.reachedRoom)
                {
                    room.SetPhaseImmediate(state.phaseIndex);
                }
                else
                {
                    state.reachedRoom = true;
                    room.FoldUp();
                }
            }
        }

        /// <summary>
        /// A computer screen began its puzzle sequence.
        /// </summary>
        public virtual void OnScreenStarted(ComputerScreen screen)
        {
        }

        /// <summary>
        /// A computer screen finished its puzzles: the room goes on to its next phase, which saves.
        /// </summary>
        public virtual void OnScreenCompleted(ComputerScreen screen)
        {
            if (room != null)
            {
                room.NewPhase();
            }
        }
    }
}
