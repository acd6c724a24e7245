/*
 * Handles 2D trigger entries by checking the entering collider for a Cursor component.
 */
using FlashbackSorceress;
using UnityEngine;
using UnityEngine.EventSystems;

public class PurgatoryDebris : MonoBehaviour
{
    private const float MAX_DIST = 4.0f;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Cursor>())
        {
        }
    }
}
