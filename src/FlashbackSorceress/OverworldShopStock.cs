/*
 * Picks which of two shop display objects is shown on Start. The glasses are shown only when the
 * "ShrewdGlasses" side quest value is 1 and no inventory item is named "Glasses"; in every other
 * case the alternative is shown.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldShopStock : MonoBehaviour
    {
        [SerializeField] private GameObject glasses;
        [SerializeField] private GameObject glassesAlternative;

        private void Start()
        {
            var hasQuest = GameData.GetSideQuestState("ShrewdGlasses").intVal == 1;

            // Null entries in the inventory list are skipped before the name comparison.
            var inventoryItem = GameData.SorceressData.Inventory.Find(x => x != null && x.name == "Glasses");
            if (inventoryItem != null)
                hasQuest = false;
            
            glasses.SetActive(hasQuest);
            glassesAlternative.SetActive(!hasQuest);
        }
    }
}
