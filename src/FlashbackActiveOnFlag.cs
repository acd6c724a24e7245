using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Loads an active state based upon flashback progression flags. Several flags can be combined with "&"
/// and negated with "!".
/// </summary>
public class FlashbackActiveOnFlag : ActiveOnFlag
{
    public FlashbackActiveOnFlag() : base()
    {
    }

    [SerializeField]
    protected string progressFlagId;

    protected override bool FlagActive()
    {
        // A single flag without "&" is passed to HasFlag as is, unless a "!" in it marks
        // negation.
        if (progressFlagId.Contains("&"))
        {
            List<string> flags = new List<string>(progressFlagId.Split("&"[0]));

            bool flagValid = true;

            foreach (string flag in flags)
            {
                string flagCopy = flag.Replace(" ", string.Empty);
                // Any "!" anywhere in a term negates it. Example: "A & !B" is true when A is set
                // and B is not.
                bool inverted = flag.Contains("!");
                flagCopy = flagCopy.Replace("!", string.Empty);

                bool hasFlag = HasFlag(flagCopy);

                //If the flag is inverted and no flag is found, or the flag is not inverted and flag is found, move on to next
                if ((inverted && !hasFlag) || (!inverted && hasFlag))
                {
                    continue;
                }
                //One flag is not correct then the entire sentence is invalid
                else
                {
                    flagValid = false;
                }
            }

            return flagValid;
        }

        if (progressFlagId.Contains("!"))
        {
            return !HasFlag(progressFlagId.Replace(" ", string.Empty).Replace("!", string.Empty));
        }

        return HasFlag(progressFlagId);
    }

    /// <summary>
    /// The base class never has a flag; subclasses supply the lookup.
    /// </summary>
    protected virtual bool HasFlag(string flag)
    {
        return false;
    }
}
