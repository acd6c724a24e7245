// Stand-in for TeamUtility.IO.InputManager (TeamUtility Input Manager): the game only imports the namespace, so the class is empty.
namespace TeamUtility.IO
{
    /// <summary>
    /// The input manager's entry class; it carries the namespace the game imports.
    /// </summary>
    public static class InputManager
    {
    }
}
