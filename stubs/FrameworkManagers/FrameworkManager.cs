// Stand-in for the Framework.Managers namespace (an outside framework's managers): the game only imports the namespace, so the class is empty.
namespace Framework.Managers
{
    /// <summary>
    /// The framework's manager entry class; it carries the namespace that PuzzleNode and
    /// BarkeepFlashbackSequencer import.
    /// </summary>
    public static class FrameworkManager
    {
    }
}
