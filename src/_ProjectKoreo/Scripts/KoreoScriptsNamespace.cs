namespace _ProjectKoreo.Scripts
{
    /// <summary>
    /// The game's music-sync scripts namespace. SkullSpawner imports it and uses no type from it.
    /// </summary>
    internal static class KoreoScriptsNamespace
    {
    }
}
