/*
 * Singleton that owns the fight HUD. It holds the player and opponent health bars, the opponent's
 * mana bar, name and portrait. Fighters call SetHealth with their side, and set-up code calls
 * SetNameAndPortrait for the opponent.
 */
using TMPro;
using UnityEngine;

namespace FlashbackFighter
{
    public class HealthBarUI : MonoBehaviour
    {
        public static HealthBarUI instance;

        [SerializeField]
        private LayeredHealthBar playerHealthBar;
        [SerializeField]
        private LayeredHealthBar opponentHealthBar;
        [SerializeField]
        private LayeredHealthBar opponentManaBar;
        [SerializeField]
        private TextMeshPro opponentName;
        [SerializeField]
        private Transform opponentPortraits;

        private void Awake()
        {
            // The latest Awake wins, with no duplicate check.
            instance = this;
        }

        public void SetNameAndPortrait(bool isPlayer, string name)
        {
            // Only the opponent side has a name and portrait. A call for the player does nothing.
            if (!isPlayer)
            {
                opponentName.text = Localization.LocalizeText(name).ToUpper();
                // Includes inactive children and the root itself, so portraits hidden earlier can
                // be switched back on.
                var componentsInChildren = opponentPortraits.GetComponentsInChildren<Transform>(true);
                foreach (var val in componentsInChildren)
                {
                    if (val.name.Contains("Portrait"))
                    {
                        // Portrait objects are matched by the name with spaces removed, so a
                        // two-word name matches an object whose name contains both words run
                        // together.
                        bool flag = val.name.Contains(name.Replace(" ", string.Empty));
                        val.gameObject.SetActive(flag);
                    }
                    // Only "Chandrelle" shows a mana bar. The same choice is made on every loop
                    // pass.
                    if (name == "Chandrelle")
                    {
                        opponentManaBar.gameObject.SetActive(true);
                    }
                    else
                    {
                        opponentManaBar.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void SetHealth(bool playerHealth, float amount)
        {
            // FighterController passes !rightSide here, so the fighter on the left fills the
            // player bar.
            if (playerHealth)
            {
                playerHealthBar.SetFilled(amount, false);
            }
            else
            {
                opponentHealthBar.SetFilled(amount, false);
            }
        }

        public void SetOpponentMana(float amount)
        {
            opponentManaBar.SetFilled(amount, false);
        }
    }
}
