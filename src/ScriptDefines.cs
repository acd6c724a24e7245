/*
 * Global static switches that other code reads to choose build behaviour; for example,
 * SAVELOAD_ENABLED gates reading the save file in SaveManager.Load, and STEAM_BUILD picks the save
 * folder.
 */
using UnityEngine;

public class ScriptDefines : MonoBehaviour
{
    public static bool STEAM_BUILD = false;

    public static bool ANALYTICS_ENABLED = false;

    public static bool NO_PERSISTENT_SAVEDATA = false;

    public static bool PATIENCE_TRACKER_ENABLED = false;

    public static bool SAVELOAD_ENABLED = true;

    public static bool DEBUG_KEYS_ENABLED = false;

    public static bool CHARACTER_SWITCHING_ENABLED = false;

    public static int SAVELOAD_CONFIG = 0;

    public static bool SXSW_DEMO = false;

    public static string DEMO_FINAL_SCENE = string.Empty;
}
