/*
 * Shows the turn banner for a team, preferring a dedicated localized entry and falling back to a
 * generic template, then plays the banner animation.
 */
using TMPro;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class TurnBanner : MonoBehaviour
    {
        public static TurnBanner instance;
        [SerializeField]
        private TextMeshPro teamText;

        void Awake()
        {
            instance = this;
        }

        public void ShowTurn(string teamName)
        {
            string key = teamName.ToUpper() + " Turn";
            string localized = Localization.LocalizeText(key);
            // A missing entry comes back empty or as the key itself; for team Enemy the key is
            // ENEMY Turn.
            if(string.IsNullOrEmpty(localized) || localized == key){
                teamText.text = string.Format(Localization.LocalizeText("{0} TURN"), Localization.LocalizeText(teamName).ToUpper());
            }
            else{
                teamText.text = localized.ToUpper();
            }
            GetComponent<Animation>().Play();
        }
    }
}
