// Stand-in for DG.Tweening.DOTween (DOTween): the game only imports the namespace and calls no tween, so the class is empty.
namespace DG.Tweening
{
    /// <summary>
    /// DOTween's entry class; it carries the namespace the game imports.
    /// </summary>
    public static class DOTween
    {
    }
}
