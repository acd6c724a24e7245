namespace _ProjectKoreo.MusicDataStructures
{
    /// <summary>
    /// The game's music data namespace. SkullSpawner imports it and uses no type from it.
    /// </summary>
    internal static class MusicDataStructuresNamespace
    {
    }
}
