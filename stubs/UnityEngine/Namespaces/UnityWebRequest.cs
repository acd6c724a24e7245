// Stand-in for UnityEngine.Networking: the game's files import the namespace and use none of its types,
// so it holds only the UnityWebRequest class, with no members (there is no network here).
namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest
    {
    }
}
