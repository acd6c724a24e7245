using UnityEngine;

/// <summary>
/// Reports play milestones; builds without analytics (ScriptDefines.ANALYTICS_ENABLED off) report
/// nothing.
/// </summary>
public static class AnalyticsManager
{
    public static void ReportFlashbackReached(Character.Type character)
    {
        if (!ScriptDefines.ANALYTICS_ENABLED)
            return;

        Debug.Log("Analytics: flashback reached (" + character + ")");
    }
}
