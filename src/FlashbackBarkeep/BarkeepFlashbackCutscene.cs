using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackBarkeep
{
    /// <summary>
    /// The cutscene panel over the bartender game: each numbered cutscene shows the panel and runs
    /// the dialogue "FlashbackFPPBarkeep" plus its number, and the stomping shot ends the game.
    /// </summary>
    public class BarkeepFlashbackCutscene : MonoBehaviour
    {
        [SerializeField]
        private string dialogueIdPrefix = "FlashbackFPPBarkeep";
        [SerializeField]
        private GameObject cutscenePanel;
        [SerializeField]
        private GameObject stomping;
        [SerializeField]
        private List<DialogueSpeaker> speakers = new List<DialogueSpeaker>();

        /// <summary>
        /// Shows the panel and runs the numbered dialogue to its end; the panel stays up unless
        /// closeAfter.
        /// </summary>
        public IEnumerator CutSceneSequence(int index, bool closeAfter)
        {
            cutscenePanel.SetActive(true);

            DialogueHandler.instance.RunEventById(dialogueIdPrefix + index, speakers);
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            if (closeAfter)
            {
                cutscenePanel.SetActive(false);
            }
        }

        public void ShowStomping()
        {
            cutscenePanel.SetActive(true);
            stomping.SetActive(true);
        }
    }
}
