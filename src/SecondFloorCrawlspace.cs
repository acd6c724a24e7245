/*
 * On entering the crawlspace, switches between two setups depending on whether the character holds
 * an object named KitchenKey before the platformer flashback has started.
 */
using UnityEngine;

public class SecondFloorCrawlspace : Room
{
    [Header("Crawlspace")]
    [SerializeField]
    private GameObject butlerEyes;
    [SerializeField]
    private GameObject fallVolume;
    [SerializeField]
    private GameObject thumbsDown;
    [SerializeField]
    private BoxCollider2D exitDoor;

    public override void OnEnter()
    {
        Character currentCharacter = CharacterSelector.instance.currentCharacter;
        bool discoveredLock = currentCharacter.heldObject != null && currentCharacter.heldObject.name == "KitchenKey" && !GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted);

        // With the key, the butler eyes and exit door are off and the fall volume and thumbs-down
        // are on; without it, the reverse.
        butlerEyes.SetActive(!discoveredLock);
        fallVolume.SetActive(discoveredLock);
        thumbsDown.SetActive(discoveredLock);
        exitDoor.enabled = !discoveredLock;
    }
}
