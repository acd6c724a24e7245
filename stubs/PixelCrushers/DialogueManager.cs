// Stand-in for PixelCrushers.DialogueSystem.DialogueManager (Dialogue System for Unity): the game only imports the namespace, so the class is empty.
namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The Dialogue System's entry class; it carries the namespace the game imports.
    /// </summary>
    public static class DialogueManager
    {
    }
}
