using UnityEngine;
using TMPro;

namespace FlashbackFighter
{
    /// <summary>
    /// Counts the player's hits on the AI in a row and shows the count beside the last hit. From
    /// the combo tier on, the player's strikes deal FighterController.COMBO_DAMAGE_MODIFIER times
    /// damage; the ComboMaster patch lowers the tier by its magnitude.
    /// </summary>
    public class ComboTextUI : MonoBehaviour
    {
        public static ComboTextUI instance;

        [SerializeField] private TextMeshPro text;
        [SerializeField] private Vector2 textOffset = new Vector2(0f, 3f);
        [SerializeField] private int comboTier = 5;

        public int combo;
        private bool textVisible = true;

        public bool ReachedComboTier
        {
            get { return combo >= ComboTier; }
        }

        private int ComboTier
        {
            get
            {
                if (GameData.FighterData.HasPatchOfType(PatchType.ComboMaster))
                {
                    return comboTier - (int)GameData.FighterData.GetPatchMagnitude(PatchType.ComboMaster);
                }
                return comboTier;
            }
        }

        private void Awake()
        {
            instance = this;
            ShowCombo();
        }

        /// <summary>
        /// Adds a hit and shows the count at the hit position, e.g. "3 HITS" from the second hit on.
        /// </summary>
        public void IncrementCombo(Vector3 pos)
        {
            combo++;
            text.transform.position = (Vector2)pos + textOffset;
            text.text = string.Format(Localization.LocalizeText("{0} HITS"), combo);
            text.color = ReachedComboTier ? TextColorUtil.RED_COLOR : Color.white;
            ShowCombo();
        }

        public void EndCombo()
        {
            combo = 0;
            ShowCombo();
        }

        public void SetTextVisible(bool visible)
        {
            textVisible = visible;
            ShowCombo();
        }

        /// <summary>
        /// A single hit is not a combo, so the text shows from two hits on.
        /// </summary>
        private void ShowCombo()
        {
            text.enabled = textVisible && combo > 1;
        }
    }
}
