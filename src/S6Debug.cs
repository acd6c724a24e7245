using UnityEngine;

/// <summary>
/// Debug keys. Every one answers false unless ScriptDefines.DEBUG_KEYS_ENABLED is set. Tab is the
/// skip key, the back quote the alt-skip key, F5 saves, F2 and F3 slow down and speed up dialogue,
/// F6 and F7 lower and raise gamma.
/// </summary>
public static class S6Debug
{
    private const KeyCode SKIP_KEY = KeyCode.Tab;
    private const KeyCode ALT_SKIP_KEY = KeyCode.BackQuote;
    private const KeyCode SAVE_KEY = KeyCode.F5;
    private const KeyCode SLOW_DOWN_DIALOGUE_KEY = KeyCode.F2;
    private const KeyCode SPEED_UP_DIALOGUE_KEY = KeyCode.F3;
    private const KeyCode DECREASE_GAMMA_KEY = KeyCode.F6;
    private const KeyCode INCREASE_GAMMA_KEY = KeyCode.F7;

    public static bool SkipKeyHeld()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKey(SKIP_KEY);
    }

    public static bool SkipKeyDown()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKeyDown(SKIP_KEY);
    }

    public static bool AltSkipKeyHeld()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKey(ALT_SKIP_KEY);
    }

    public static bool SaveInputPressed()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKeyDown(SAVE_KEY);
    }

    public static bool SlowDownDialoguePressed()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKeyDown(SLOW_DOWN_DIALOGUE_KEY);
    }

    public static bool SpeedUpDialoguePressed()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKeyDown(SPEED_UP_DIALOGUE_KEY);
    }

    public static bool DecreaseGammaPressed()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKeyDown(DECREASE_GAMMA_KEY);
    }

    public static bool IncreaseGammaPressed()
    {
        return ScriptDefines.DEBUG_KEYS_ENABLED && Input.GetKeyDown(INCREASE_GAMMA_KEY);
    }
}
