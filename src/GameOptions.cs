/*
 * Holds the game-wide options object that Localization reads and writes its language through. It
 * also turns the quality level and the dialogue speed setting into values the game uses.
 */
using UnityEngine;

[System.Serializable]
public class GameOptions {
    public enum QualityLevel {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Indexed by options.dialogueSpeed, so the valid tiers are 0 to 5. The default tier, 3, gives
    /// 0.45.
    /// </summary>
    public static readonly float[] DIALOGUE_TIERS = {0.20f, 0.35f, 0.4f, 0.45f, 0.75f, 1.25f};
    public const int DEFAULT_DIALOGUE_TIER = 3;
    public const float DEFAULT_GAMMA = 0;

    public static SaveLoad.OptionsSaveData options = new SaveLoad.OptionsSaveData();

    public static QualityLevel GraphicsQuality
    {
        get {
            // Unity quality indices 0, 1 and 2 map to Low, Medium and High; any other index
            // reports Low.
            switch(QualitySettings.GetQualityLevel())
            {
                case (int)QualityLevel.Low:
                default:
                    return QualityLevel.Low;
                case (int)QualityLevel.Medium:
                    return QualityLevel.Medium;
                case (int)QualityLevel.High:
                    return QualityLevel.High;
            }
        }
    }

    public static float DialogueTextSpeed
    {
        get {
            return DIALOGUE_TIERS[options.dialogueSpeed];
        }
    }
}
