/*
 * On start, swaps this object's sprite when the player owns a patch of the chosen type; when they
 * don't and hideIfNotUnlocked is set, it disables the renderer instead.
 */
using UnityEngine;

namespace FlashbackFighter
{
  public class PatchBodySprite : MonoBehaviour
  {
    public PatchType patch;
    public Sprite spriteSwap;
    public bool hideIfNotUnlocked = true;

    private void Start()
    {
      if (GameData.FighterData.HasPatchOfType(patch))
      {
        if (spriteSwap != null)
        {
          GetComponent<SpriteRenderer>().sprite = spriteSwap;
        }
      }
      else if (hideIfNotUnlocked)
      {
        GetComponent<SpriteRenderer>().enabled = false;
      }
    }
  }
}
