using System.Collections.Generic;

namespace FlashbackFPP
{
    /// <summary>
    /// Saved progress of the first person protagonist chapter: the tarot cards found and read, the
    /// subtitles setting and one room state per scene.
    /// </summary>
    [System.Serializable]
    public class FPPFlashbackData
    {
        public List<TarotCard> collectedCards = new List<TarotCard>();
        public List<TarotCard> readCards = new List<TarotCard>();
        public bool subtitlesEnabled = true;
        public List<FPPSceneState> sceneStates = new List<FPPSceneState>();

        /// <summary>
        /// The state of the loaded scene, created on first use.
        /// </summary>
        public FPPSceneState GetCurrentSceneState()
        {
            return GetSceneState(SceneLoader.CurrentScene);
        }

        /// <summary>
        /// The state stored for the given scene; a new empty one is added if there is none yet.
        /// </summary>
        public FPPSceneState GetSceneState(string sceneId)
        {
            FPPSceneState state = sceneStates.Find(x => x.sceneId == sceneId);
            if (state == null)
            {
                state = new FPPSceneState();
                state.sceneId = sceneId;
                sceneStates.Add(state);
            }
            return state;
        }
    }
}
