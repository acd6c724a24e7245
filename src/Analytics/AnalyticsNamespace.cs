namespace Analytics
{
    /// <summary>
    /// The game's Analytics namespace. CheatsHandler and EnemyUnit import it; reporting goes
    /// through the global AnalyticsManager.
    /// </summary>
    internal static class AnalyticsNamespace
    {
    }
}
