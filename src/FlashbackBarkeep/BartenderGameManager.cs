using UnityEngine;

namespace FlashbackBarkeep
{
    /// <summary>
    /// Root of the bartender minigame: the barkeep, the spawner and the patrons sit under its
    /// object, so turning the object off ends the game.
    /// </summary>
    public class BartenderGameManager : MonoBehaviour
    {
    }
}
