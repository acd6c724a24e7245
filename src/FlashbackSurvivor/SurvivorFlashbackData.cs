/*
 * Holds the saved survivor progress: the overworld node and facing, scrap, progress flags and
 * owned upgrades. Upgrades are stored as named asset references and turned back into upgrade
 * objects whenever Upgrades is read. Every upgrade query reports nothing in scenes whose name
 * contains firstpersonprotagonist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    [System.Serializable]
    public class SurvivorFlashbackData
    {
        public int overworldNodeId;
        public List<ScriptableObjectReference>upgradeRefs = new List<ScriptableObjectReference>();
        public List<UpgradeData> Upgrades
        {
            get{
                return ScriptableObjectReference.ConvertList<UpgradeData>(upgradeRefs);
            }
        }
        public int scrap;
        public List<string> progressFlags = new List<string>();

        public bool cameraHintShown;

        /// <summary>
        /// True only while the PonyMod flag is set and HardcoreModeStarted is not.
        /// </summary>
        public bool PonyMod => progressFlags.Contains("PonyMod") && !progressFlags.Contains("HardcoreModeStarted");

        public Facing overworldFacing = Facing.Up;

        public void AddUpgrade(UpgradeData upgrade)
        {
            // Skips upgrades already owned, so the list gains no duplicates here.
            if(!Upgrades.Contains(upgrade)){
                upgradeRefs.Add(new ScriptableObjectReference("Data/FlashbackSurvivor/Upgrades/", upgrade));
            }
        }

        public void LoseUpgrade(UpgradeData upgrade)
        {
            // Matches by asset name, removes only the first match, and does nothing if none is
            // found.
            var refToRemove = upgradeRefs.Find(x => x.fileName == upgrade.name);
            if(refToRemove != null){
                upgradeRefs.Remove(refToRemove);
            }
        }

        public void BuyUpgrade(UpgradeData upgrade)
        {
            scrap -= upgrade.scrapCost;
            AddUpgrade(upgrade);
        }

        private bool UpgradesDisabled => SceneLoader.CurrentScene.Contains("firstpersonprotagonist");

        public bool HasUpgradeOfType(UpgradeType type)
        {
            return Upgrades.Find(x => x.type == type) && !UpgradesDisabled;
        }

        public bool HasUpgrade(string name)
        {
            return Upgrades.Find(x => x.displayedName == name) && !UpgradesDisabled;
        }

        public float HighestMagnitudeOfUpgradeType(UpgradeType type)
        {
            UpgradeData highest = null;
            foreach(var upgrade in Upgrades){
                if(upgrade.type == type){
                    // Strict comparison keeps the first of equal magnitudes; owned magnitudes 1
                    // and 3 of the type give 3, and none gives 0.
                    if(!highest || upgrade.magnitude > highest.magnitude)
                        highest = upgrade;
                }
            }
            if(highest && !UpgradesDisabled){
                return highest.magnitude;
            }
            return 0;
        }
    }
}
