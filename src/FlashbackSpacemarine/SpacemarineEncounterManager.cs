/*
 * Adapts the shared encounter flow to the flashback level. Music is paused when a battle begins,
 * the camera zooms and focuses one unit above the pixel player, and the scene state is saved
 * before the base save. A lost battle skips the base end handling and records an RPG death
 * instead. Loading the overworld saves the game and then loads the sorceress overworld scene.
 */
using FlashbackSorceress;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineEncounterManager : EncounterManager
    {
        protected override CameraController CamController => SpacemarineCameraController.instance;
        protected override string BattleLostMessage => Localization.LocalizeText("You black out... and get kicked back to the overworld.", false);

        protected override void Save()
        {
            SceneStateManager.instance.SaveSceneState();
            base.Save();
        }

        public override void StartEncounter(EncounterData encounter, OverworldEnemyEncounter enemy)
        {
            SpacemarineRPGManager.instance.PauseAudio();
            
            base.StartEncounter(encounter, enemy);
        }

        protected override void ZoomIntoEncounter()
        {
            SpacemarineCameraController.instance.SetZoom(2f, 1f);
            SpacemarineCameraController.instance.FocusTarget((Vector2)OverworldPlayerController.instance.transform.position + Vector2.up);
        }

        public override void EndEncounter(bool playerWon)
        {
            if (playerWon)
            {
                base.EndEncounter(playerWon);
            }
            else
            {
                GameData.SpacemarineData.OnRPGDeath();
            }

            // The end sequence runs for both outcomes, after either branch.
            StartCoroutine(EndEncounterSequence(playerWon));
        }

        protected override void StartLoadOverworld()
        {
            SaveLoad.SaveManager.Save();
        }

        protected override void CompleteLoadOverworld()
        {
            SceneLoader.Load(GameData.SorceressData.overworldScene);
        }
    }
}
