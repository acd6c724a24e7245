/*
 * Assigns sprite sorting orders to every object tagged "SorceressOverworld" so that lower sprites
 * draw in front of higher ones. Objects whose names contain "SORT" are instead placed one order
 * below or above the nearest sprite renderer among their ancestors.
 */
using System;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldSorter : MonoBehaviour
    {
        [SerializeField] private bool sortOnStart = true;
        
        private void Start()
        {
            if (sortOnStart)
            {
                Sort();
            }
        }

        public static void SetSortOrder(SpriteRenderer sr)
        {
            // Lower world Y gives a higher order, so it draws on top. Example: y = 1.5 gives -150,
            // and y = -2 gives 200. The int cast truncates toward zero, so y = 0.123 gives -12.
            sr.sortingOrder = (int) (-100f * sr.transform.position.y);
        }

        public void Sort()
        {
            var gameObjects = GameObject.FindGameObjectsWithTag("SorceressOverworld");
            foreach (var obj in gameObjects)
            {
                var renderer = obj.GetComponent<SpriteRenderer>();
                if (renderer != null)
                {
                    // A name with "SORT" but neither suffix is left with the sorting order it
                    // already had.
                    if (obj.name.Contains("SORT"))
                    {
                        if (obj.name.Contains("_belowParent"))
                        {
                            // Calling GetComponentInParent on the parent starts the search at the
                            // parent, so this object's own renderer is excluded. The result
                            // depends on whether the parent was re-sorted earlier in this same
                            // loop.
                            renderer.sortingOrder = obj.transform.parent.GetComponentInParent<SpriteRenderer>().sortingOrder - 1;
                        }
                        else if (obj.name.Contains("_aboveParent"))
                        {
                            renderer.sortingOrder = obj.transform.parent.GetComponentInParent<SpriteRenderer>().sortingOrder + 1;
                        }
                    }
                    else
                    {
                        SetSortOrder(renderer);
                    }
                }
            }
        }
    }
}
