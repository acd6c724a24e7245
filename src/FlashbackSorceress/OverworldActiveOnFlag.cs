/*
 * Answers FlashbackActiveOnFlag's flag check from the sorceress save data.
 */
namespace FlashbackSorceress
{
    public class OverworldActiveOnFlag : FlashbackActiveOnFlag
    {
        protected override bool HasFlag(string flag)
        {
            return GameData.SorceressData.HasFlag(flag);
        }
    }
}
