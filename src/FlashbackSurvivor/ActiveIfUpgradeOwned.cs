/*
 * Enables or disables its GameObject once, at Start, depending on whether the saved survivor data
 * lists this upgrade by its displayed name.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    // Hide objects if player doesn't have upgrade for them
    public class ActiveIfUpgradeOwned : MonoBehaviour
    {
        [SerializeField]
        private UpgradeData upgrade;

        private void Start()
        {
            if (GameData.SurvivorData.HasUpgrade(upgrade.displayedName))
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
