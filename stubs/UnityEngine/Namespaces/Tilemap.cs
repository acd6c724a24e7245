// Stand-in for UnityEngine.Tilemaps: the game's files import the namespace and use none of its types,
// so it holds only the Tilemap component, with no members.
namespace UnityEngine.Tilemaps
{
    public sealed class Tilemap : Behaviour
    {
    }
}
