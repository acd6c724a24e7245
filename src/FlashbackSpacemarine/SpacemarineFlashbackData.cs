/*
 * Holds the flashback's saved state: per-scene states, the current weapon id, a list of progress
 * flags, and the character's RPG unit data. The unit data is built with defaults the first time
 * RPGUnitInfo is read, or whenever the saved copy has no name. AddFlag records a flag only once,
 * but saves on every call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SaveLoad;
using FlashbackSorceress;

namespace FlashbackSpacemarine
{
    [System.Serializable]
    public class SpacemarineFlashbackData
    {
        public List<SceneState> sceneStates = new List<SceneState>();
        public string playerWeaponId = "LMG";

        [SerializeField]
        private UnitInfo rpgUnitInfo; // Lazarus data for the current run
        [SerializeField]
        private List<string> progressFlags = new List<string>(); // Can be used to store various flags such as intro dialogue played

        /// <summary>
        /// Every read runs InitializeRPGData first. So the getter never returns a unit with an
        /// empty name, while code that uses the rpgUnitInfo field directly gets no such guarantee.
        /// </summary>
        public UnitInfo RPGUnitInfo
        {
            get 
            {
                InitializeRPGData();
                return rpgUnitInfo; 
            }            
        }

        /// <summary>
        /// List.Find returns null when no scene state has the current scene's id.
        /// </summary>
        public SceneState GetCurrentSceneState()
        {
            return sceneStates.Find(x => x.sceneId == SceneLoader.CurrentScene);
        }

        /// <summary>
        /// Received Orb Count
        /// </summary>
        public int NumOrbsHit()
        {
            int count = 0;

            foreach(string flag in progressFlags)
            {
                if(flag.Contains("Orb"))
                {
                    count++;
                }
            }

            return count;
        }
        
        public void AddFlag(string flag)
        {
            if(!progressFlags.Contains(flag))
            {
                progressFlags.Add(flag);
            }

            SaveManager.Save();
        }

        public bool HasFlag(string flag)
        {
            return progressFlags.Contains(flag);
        }

        /// <summary>
        /// Works on the field directly, not through RPGUnitInfo, so the unit must already exist. A
        /// scene state whose id contains "rnd" and that has at least one squad state is also
        /// required; Find returns null otherwise.
        /// </summary>
        public void OnRPGDeath()
        {
            rpgUnitInfo.currentHealth = rpgUnitInfo.maxHealth;
            rpgUnitInfo.currentMana = rpgUnitInfo.maxMana;
            SceneState sceneState = sceneStates.Find(x => x.sceneId.Contains("rnd"));
            sceneState.squadStates[0].pos = new Vector2(-1f, 0f);
        }

        public SpacemarineFlashbackData()
        {

        }

        private void InitializeRPGData()
        {
            // The character's stats come from the second party entry if that entry has gained
            // experience. Otherwise they default to 350 health and 1500 experience. Mana is always
            // 12, and the same three moves are loaded.
            if (rpgUnitInfo == null || string.IsNullOrEmpty(rpgUnitInfo.displayedName))
            {
                rpgUnitInfo = new UnitInfo();
                rpgUnitInfo.usesAmmo = true;
                rpgUnitInfo.displayedName = "Lazarus";
                rpgUnitInfo.maxMana = rpgUnitInfo.currentMana = 12;
                if(GameData.SorceressData.partyData.Count >= 2 && GameData.SorceressData.partyData[1].experience > 0){
                    rpgUnitInfo.maxHealth = rpgUnitInfo.currentHealth = GameData.SorceressData.partyData[1].maxHealth;
                    rpgUnitInfo.experience = GameData.SorceressData.partyData[1].experience;
                } else {
                    rpgUnitInfo.maxHealth = rpgUnitInfo.currentHealth = 350;
                    rpgUnitInfo.experience = 1500;
                }
                rpgUnitInfo.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Spacemarine_HipShot"));
                rpgUnitInfo.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Spacemarine_AOE"));
                rpgUnitInfo.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Spacemarine_Reload"));
            }
        }
    }
}
