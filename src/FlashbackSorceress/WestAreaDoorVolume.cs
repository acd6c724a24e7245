/*
 * While Orb1Found is set but LazarusDarkSword is not, this door plays a teleport sound and loads
 * the void scene instead; otherwise the normal door load runs.
 */
using UnityEngine;

namespace FlashbackSorceress {
    public class WestAreaDoorVolume : OverworldDoorVolume
    {
        protected override void StartSceneLoad() {
            if (GameData.SorceressData.HasFlag("Orb1Found") && !GameData.SorceressData.HasFlag("LazarusDarkSword")) {
                AudioController.Instance.PlaySound("MagicTeleporter_Use");
                SceneLoader.StartAsyncLoad("flashback_sorceress_2_void");
            } else
                base.StartSceneLoad();
        }
    }
}
