/*
 * Points the clock hand from the chapter index: 180 minus 30 degrees per chapter, so index 0 gives
 * 150 degrees and index 2 gives 90.
 */
using UnityEngine;

public class WallClock : MonoBehaviour
{
    [SerializeField]
    private Transform clockHand;

    private void Start()
    {
        SetHandRotation();
    }

    private void SetHandRotation()
    {
        float rotation = 180 - (GameData.GetChapterIndex() + 1) * 30;
        clockHand.transform.localRotation = Quaternion.Euler(0, 0, rotation);
    }
}
