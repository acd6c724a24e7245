/*
 * Drives a UI button for one cheat. It builds the cheat's localized label and short code name from
 * the CheatType enum name, passes clicks to ancestor objects through SendMessageUpwards, and shows
 * the pressed or unpressed state with colours, sprites and an inline TextMeshPro sprite icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FlashbackSurvivor
{
    public class CheatButton : MonoBehaviour
    {
        public CheatType cheatType;

        [SerializeField]
        private Sprite pressedSprite;

        [SerializeField]
        private Sprite defaultSprite;

        private bool pressed = false;

        private void Start()
        {
            // Applies the initial unpressed look.
            ShowPressed(pressed);
        }

        public static string GetCheatDisplayedName(CheatType cheatType)
        {
            // The enum name is split into words; the Replace then renames InfiniteSpeed's label
            // before it is localized.
            string displayedName = CustomString.SpaceCamelCase(cheatType.ToString(), false);
            displayedName = displayedName.Replace("Infinite Speed", "Infinite Movement");
            return Localization.LocalizeText(displayedName);
        }

        public static string GetCheatCodeName(CheatType cheatType)
        {
            // Built from the localized label, lowercased and with spaces removed, so the code name
            // depends on the active language.
            string cheatName = GetCheatDisplayedName(cheatType).ToLower().Replace(" ", string.Empty);
            // Names longer than 14 characters keep only the first 14; e.g. "infinitemovement" (16)
            // becomes "infinitemoveme".
            if (cheatName.Length > 14)
                cheatName = cheatName.Substring(0, 14);
            return cheatName;
        }

        public void OnButtonClick()
        {
            // Any ancestor component with an OnCheatButtonPressed method receives this button as
            // the argument.
            SendMessageUpwards("OnCheatButtonPressed", this);
        }

        public void ShowPressed(bool pressed)
        {
            this.pressed = pressed;
            TextMeshProUGUI tm = GetComponentInChildren<TextMeshProUGUI>();
            // Icon index 1 marks pressed and 0 unpressed; label and background turn white when
            // pressed and gray otherwise.
            tm.text = GetCheatDisplayedName(cheatType) + " <sprite=\"cheat_UI_icons\" index=" + (pressed ? "1" : "0") + ">";
            tm.color = pressed ? Color.white : Color.gray;
            GetComponent<Image>().color = pressed ? Color.white : Color.gray;
            GetComponent<Image>().sprite = pressed ? pressedSprite : defaultSprite;
        }

        /// <summary>
        /// Returns two localized description lines; a cheat type without a case leaves both entries
        /// null.
        /// </summary>
        public string[] GetDescriptionStrings()
        {
            string[] descriptionTextArray = new string[2];
            switch (cheatType)
            {
                case CheatType.ChainShot:
                    descriptionTextArray[0] = Localization.LocalizeText("friendly shots chain to");
                    descriptionTextArray[1] = Localization.LocalizeText("adjacent enemies");
                    break;
                case CheatType.ExcessiveGore:
                    descriptionTextArray[0] = Localization.LocalizeText("more blood");
                    descriptionTextArray[1] = Localization.LocalizeText("more gore");
                    break;
                case CheatType.InfiniteDamage:
                    descriptionTextArray[0] = Localization.LocalizeText("enemies take maximum");
                    descriptionTextArray[1] = Localization.LocalizeText("damage from attacks");
                    break;
                case CheatType.InfiniteRange:
                    descriptionTextArray[0] = Localization.LocalizeText("friendly units can attack at");
                    descriptionTextArray[1] = Localization.LocalizeText("any distance. even rocky.");
                    break;
                case CheatType.InfiniteSpeed:
                    descriptionTextArray[0] = Localization.LocalizeText("friendly units can move");
                    descriptionTextArray[1] = Localization.LocalizeText("any distance");
                    break;
                case CheatType.Magnetism:
                    descriptionTextArray[0] = Localization.LocalizeText("when friendly units move they");
                    descriptionTextArray[1] = Localization.LocalizeText("pick up units along the way");
                    break;
                case CheatType.MineFoot:
                    descriptionTextArray[0] = Localization.LocalizeText("friendly units drop mines");
                    descriptionTextArray[1] = Localization.LocalizeText("after each step");
                    break;
            }
            return descriptionTextArray;
        }
    }
}
