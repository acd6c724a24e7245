/*
 * Answers flag checks for the base class from spacemarine save data.
 */
namespace FlashbackSpacemarine
{
    public class SpacemarineActiveOnFlag : FlashbackActiveOnFlag
    {
        protected override bool HasFlag(string flag)
        {
            return GameData.SpacemarineData.HasFlag(flag);
        }
    }
}
