using UnityEngine;


/// <summary>
/// Loads an active state based upon tavern progression flags
/// </summary>
public class TavernActiveOnFlag : ActiveOnFlag
{
    public TavernActiveOnFlag() : base()
    {
    }

    [SerializeField]
    protected GameData.MainProgressFlag flag;

    /// <summary>
    /// The object is active when the chosen main progress flag has been set.
    /// </summary>
    protected override bool FlagActive()
    {
        return GameData.ProgressFlagMet(flag);
    }
}
