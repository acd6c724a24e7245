/*
 * Every frame while not paused, reads the ankh count from save data and shows it as "xN/36". The
 * background, icon and text are hidden whenever the count is zero or less.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FlashbackSorceress
{
    public class AnkhUI : MonoBehaviour
    {
        // Fields
        [SerializeField]
        private TextMeshPro text;
        [SerializeField]
        private SpriteRenderer bg;
        [SerializeField]
        private SpriteRenderer icon;

        // Methods
        void Update()
        {
            if (InGameOptions.Paused) { return; }

            ShowAnkhs(GameData.SorceressData.ankhs);
        }
        private void ShowAnkhs(int numAnkhs) {
            bool show = numAnkhs > 0;
            bg.enabled = show;
            icon.gameObject.SetActive(show);
            text.enabled = show;
            if (show)
            {
                text.text = "x" + numAnkhs.ToString() + "/36";
            }
        }
    }
}
