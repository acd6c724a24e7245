/*
 * Sets a renderer hierarchy's sorting order from the grid's order for this transform, applying
 * only the change since the last call so repeated Sort calls don't add up.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SurvivorBattleSortedObject : MonoBehaviour
    {
        int lastOrderChange;

        private void Start()
        {
            Sort();
        }

        public void Sort()
        {
            int order = GridManager.GetSortOrder(transform);
            GetComponent<RecursiveRendererSort>().ChangeSortingOrder(order - lastOrderChange);
            lastOrderChange = order;
        }
    }
}
