/*
 * Checks flags against the progress flags stored in the survivor game data.
 */
namespace FlashbackSurvivor
{
    public class SurvivorActiveOnFlag : FlashbackActiveOnFlag
    {
        protected override bool HasFlag(string flag)
        {
            return GameData.SurvivorData.progressFlags.Contains(flag);
        }
    }
}
