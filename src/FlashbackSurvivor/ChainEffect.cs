/*
 * Places four directional chain sprites at a unit's grid space and highlights the ones whose
 * direction matches a second unit lying in the same row or column.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class ChainEffect : MonoBehaviour
    {
        public SpriteRenderer top;
        public SpriteRenderer bottom;
        public SpriteRenderer left;
        public SpriteRenderer right;

        /// <summary>
        /// Draws top and left 10 below the unit and bottom and right 10 above it; for example, unit
        /// order 50 gives 40 and 60.
        /// </summary>
        private void SetSortingOrder(int unitSortingOrder)
        {
            SpriteRenderer upper = top;
            int upperOrder = unitSortingOrder - 10;
            left.sortingOrder = upperOrder;
            upper.sortingOrder = upperOrder;
            SpriteRenderer lower = bottom;
            int lowerOrder = unitSortingOrder + 10;
            right.sortingOrder = lowerOrder;
            lower.sortingOrder = lowerOrder;
        }

        public void ShowChainBetween (Unit unit1, Unit unit2)
        {
            // A sub-unit as the first unit does not move or re-sort the effect.
            if (unit1 != null && !unit1.IsSubUnit)
            {
                SetSortingOrder(unit1.GetComponent<RecursiveSortingOrder>().LastOrderChange);
                transform.position = unit1.currentSpace.transform.position;
            }
            if (unit1 != null && unit2 != null)
            {
                // Top lights up for a greater x on the same y, bottom for a smaller x, left for a
                // greater y on the same x, and right for a smaller y. A diagonal second unit dims
                // all four.
                SetShown(top, unit2.currentSpace.y == unit1.currentSpace.y && unit2.currentSpace.x > unit1.currentSpace.x);
                SetShown(bottom, unit2.currentSpace.y == unit1.currentSpace.y && unit2.currentSpace.x < unit1.currentSpace.x);
                SetShown(left, unit2.currentSpace.y > unit1.currentSpace.y && unit2.currentSpace.x == unit1.currentSpace.x);
                SetShown(right, unit2.currentSpace.y < unit1.currentSpace.y && unit2.currentSpace.x == unit1.currentSpace.x);
            }
            if (unit2 == null)
            {
                SetShown(top, false);
                SetShown(bottom, false);
                SetShown(left, false);
                SetShown(right, false);
            }
        }

        /// <summary>
        /// Unlit directions stay visible, at half alpha and 0.75 scale.
        /// </summary>
        private void SetShown(SpriteRenderer dir, bool shown)
        {
            dir.color = new Color(1f, 1f, 1f, shown ? 1f : 0.5f);
            dir.transform.localScale = shown ? Vector2.one : Vector2.one * 0.75f;
        }
    }
}
