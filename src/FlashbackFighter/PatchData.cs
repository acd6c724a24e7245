/*
 * Asset that describes one fighter patch: display name, text and icon, plus an effect type and a
 * magnitude.
 */
using UnityEngine;

namespace FlashbackFighter
{
  [CreateAssetMenu(fileName = "FighterPatchData", menuName = "FlashbackFighter/PatchData", order = 1)]
  public class PatchData : ScriptableObject
  {
    [Header("Display")]
    public string name;
    [TextArea]
    public string description;
    public Sprite icon;
    [Header("Effect")]
    public PatchType type;
    public float magnitude;

    public string GetDescription()
    {
      var text = Localization.LocalizeText(description);
      // The token is replaced after localization, so translations must keep it. The magnitude is
      // rounded to a whole number, e.g. 12.6 becomes "13".
      text = text.Replace("[magnitude]", magnitude.ToString("0"));
      return text;
    }
  }
}
