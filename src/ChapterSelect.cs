/*
 * Turns a chapter-select button press into a prepared save and then starts the game.
 * OnChapterButtonPressed reads two digits from the button's name. ConfigureSave maps that chapter
 * and sub-chapter pair onto a save preset, and sometimes onto a starting scene id. Only after that
 * is StartScreen.StartGame called. A flag lets just the first press through.
 */
using UnityEngine;
using UnityEngine.UI;
using SaveLoad;

public class ChapterSelect : MonoBehaviour 
{
    [SerializeField]
    private StartScreen startScreen;

    /// <summary>
    /// Set on the first accepted press and never cleared here, so later presses on any button are
    /// ignored while this component lives.
    /// </summary>
    private bool chapterSelected;

    public void OnChapterButtonPressed(Button button)
    {
        if (!chapterSelected)
        {
            chapterSelected = true;
            // Strips every "C" and "_" from the button's name to leave the digits: a button named
            // "C2_3" becomes "23".
            string buttonId = button.name.Replace("C", string.Empty).Replace("_", string.Empty);
            int chapter = 1;
            // Only the first two characters are read, each as a single digit, so the name must
            // keep at least two characters after stripping; "23" gives chapter 2 and sub-chapter
            // 3.
            int.TryParse(buttonId[0].ToString(), out chapter);
            int subChapter = 1;
            int.TryParse(buttonId[1].ToString(), out subChapter);
            // The save is configured first so that StartGame runs with the chosen state already in
            // SaveManager.saveFile.
            ConfigureSave(chapter, subChapter);
            startScreen.StartGame();
        }
    }

    /// <summary>
    /// Nested switch over chapter, then sub-chapter. Each case either resets the save or applies a
    /// SaveConfigs preset, and some cases then overwrite saveFile.sceneId to pick a particular
    /// scene. A pair with no matching case, such as chapter 7 or chapter 1 sub-chapter 5, changes
    /// nothing, so the save stays as it was loaded.
    /// </summary>
    private void ConfigureSave(int chapter, int subChapter)
    {
        switch (chapter)
        {
            // First flashback chapter
            case 1:
                switch (subChapter)
                {
                    // Start of the game
                    case 1:
                        // Chapter 1, sub-chapter 1 wipes the save through ResetSaveFile, keeping
                        // only the persistent progress it copies back.
                        SaveManager.ResetSaveFile();
                        break;
                    case 2:
                        // The sceneId assignment comes after the preset, so it replaces whatever
                        // scene id the preset left in the save.
                        SaveConfigs.PostPlatformerFlashback();
                        SaveManager.saveFile.sceneId = "flashback_platformer_1";
                        break;
                    case 3:
                        SaveConfigs.PostPlatformerFlashback();
                        SaveManager.saveFile.sceneId = "flashback_platformer_3";
                        break;
                    case 4:
                        SaveConfigs.PostPlatformerFlashback();
                        SaveManager.saveFile.sceneId = "flashback_platformer_5";
                        break;
                }
                break;
            // Second flashback chapter
            case 2:
                switch (subChapter)
                {
                    // The pie making minigame
                    case 1:
                        // No scene id is written here, so the starting scene is whatever the
                        // preset leaves in the save.
                        SaveConfigs.PieMaking();
                        break;
                    case 2:
                        SaveConfigs.PostFighterFlashback();
                        SaveManager.saveFile.sceneId = "flashback_fighter_1";
                        break;
                    case 3:
                        // Sub-chapters 3 and 4 share one preset and differ only in the scene id
                        // written afterwards.
                        SaveConfigs.MidFighterFlashback();
                        SaveManager.saveFile.sceneId = "flashback_fighter_3";
                        break;
                    case 4:
                        SaveConfigs.MidFighterFlashback();
                        SaveManager.saveFile.sceneId = "flashback_fighter_5";
                        break;
                }
                break;
            // Third flashback chapter
            case 3:
                switch (subChapter)
                {
                    case 1:
                        SaveConfigs.MidFighterFlashback();
                        break;
                    case 2:
                        SaveConfigs.PostSorceressFlashback();
                        SaveManager.saveFile.sceneId = "flashback_sorceress_1";
                        break;
                    case 3:
                        SaveConfigs.SorceressFlashbackPostTutorial();
                        break;
                    case 4:
                        SaveConfigs.SorceressFlashbackShip();
                        break;
                }
                break;
            // Fourth flashback chapter - survivor flashback
            case 4:
                switch (subChapter)
                {
                    // Start of first floor
                    case 1:
                        SaveConfigs.SurvivorFirstFloor();
                        break;
                    case 2:
                        SaveConfigs.PostSurvivorFlashback();
                        SaveManager.saveFile.sceneId = "flashback_survivor_1";
                        break;
                    case 3:
                        SaveConfigs.SurvivorFlashbackAliens();
                        break;
                    case 4:
                        SaveConfigs.SurvivorFlashbackBossRush();
                        break;
                    case 5:
                        SaveConfigs.SurvivorFlashbackHardcore();
                        break;
                }
                break;
            // Fifth flashback chapter - spacemarine flashback
            case 5:
                switch (subChapter)
                {
                    case 1:
                        SaveConfigs.SpacemarineFirstFloor();
                        break;
                    case 2:
                        SaveConfigs.PostSpacemarineFlashback();
                        SaveManager.saveFile.sceneId = "flashback_spacemarine_1";
                        break;
                    case 3:
                        SaveConfigs.SpacemarinePostFirefight();
                        // Same scene id as sub-chapter 2 but a different preset, so these two
                        // start in one scene with different save state.
                        SaveManager.saveFile.sceneId = "flashback_spacemarine_1";
                        break;
                    case 4:
                        SaveConfigs.PostSpacemarineFlashback();
                        SaveManager.saveFile.sceneId = "flashback_spacemarine_rnd";
                        break;
                    case 5:
                        SaveConfigs.PostSpacemarineFlashback();
                        SaveManager.saveFile.sceneId = "flashback_spacemarine_secondfloor";
                        break;
                }
                break;
            // First person protagonist chapter - final flashback
            case 6:
                switch (subChapter)
                {
                    case 1:
                        // Reuses a chapter-5 preset without changing its scene id.
                        SaveConfigs.PostSpacemarineFlashback();
                        break;
                    case 2:
                        SaveConfigs.FPPCabin();
                        SaveManager.saveFile.sceneId = "flashback_firstpersonprotagonist_1";
                        break;
                    case 3:
                        SaveConfigs.FPPCabin();
                        SaveManager.saveFile.sceneId = "flashback_firstpersonprotagonist_2";
                        break;
                    case 4:
                        SaveConfigs.FPPLaunchParty();
                        break;
                    case 5:
                        // Sub-chapters 2, 3 and 5 share the cabin preset and differ only in scene
                        // id.
                        SaveConfigs.FPPCabin();
                        SaveManager.saveFile.sceneId = "flashback_firstpersonprotagonist_4";
                        break;
                }
                break;
        }
    }
}
