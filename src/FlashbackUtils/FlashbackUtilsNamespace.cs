namespace FlashbackUtils
{
    /// <summary>
    /// The game's FlashbackUtils namespace. CrosshairUI and SquadmemberUI import it; the helpers
    /// they call are global.
    /// </summary>
    internal static class FlashbackUtilsNamespace
    {
    }
}
