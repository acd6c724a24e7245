namespace Utility
{
    /// <summary>
    /// The game's Utility namespace. BombRunSceneSequence, BureauSceneSequence, DarkForestSequence
    /// and DetentionCenterSequence import it; the helpers they call are global.
    /// </summary>
    internal static class UtilityNamespace
    {
    }
}
