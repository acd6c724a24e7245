/*
 * Shows the alive counter, centre messages and a stacking kill feed. The constructor seeds a fixed
 * nickname pool and the words used for generated names. BuildNicknameList tops the pool up to 100,
 * adding Steam friend names first on Steam builds. Each feed entry draws a victim name and removes
 * it, so the pool shrinks by one per death. New entries sit at offset 0 and push older ones up.
 * Each entry plays its Animation after 3.5 s and is destroyed half a second later.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class BattleRoyaleUI : MonoBehaviour
    {
        #region Singleton
        public static BattleRoyaleUI instance;
        #endregion

        #region Public Fields
        #endregion

        #region Serialized Fields
        [SerializeField] private TextMeshPro numAliveText;
        [SerializeField] private Transform killsParent;
        [SerializeField] private GameObject killsUI;
        [SerializeField] private TextMeshPro messageText;
        #endregion

        #region Private Fields
        private List<GameObject> activeKillsUIs;
        private List<string> enemyNicknames;
        private List<string> randomNicknames;
        /// <summary>
        /// This is the vertical step between feed entries. For example, three entries sit at y 0,
        /// 0.35 and 0.7.
        /// </summary>
        private const float KILLS_UI_SPACING = 0.35f;
        #endregion

        /// <summary>
        /// The lists are built in the constructor, so they exist before Awake and before any Reset
        /// call.
        /// </summary>
        public BattleRoyaleUI()
        {
            activeKillsUIs = new List<GameObject>();

            enemyNicknames = new List<string>
            {
                "gravelmoth", 
                "tin lantern", 
                "Quibbleton", 
                "hovergoat", 
                "Bramblewick", 
                "Puddlefoot", 
                "Turnip", 
                "Fennick", 
                "SprocketSoup", 
                "CopperKettle", 
                "Riverdog", 
                "plonk", 
                "Zestrel", 
                "WillowQuill", 
                "captain_gadget", 
                "player_unheardof", 
                "chicken_pizza", 
                "rarelyknownplayer", 
                "PubCheese"
            };

            randomNicknames = new List<string>
            {
                "Player", 
                "User", 
                "Boi", 
                "Gurl", 
                "Champ", 
                "Boss", 
                "Buddy", 
                "xXx", 
                "xoxo", 
                "Smelly", 
                "Unbeknownst", 
                "Weasel", 
                "Chef", 
                "Rookie"
            };
        }

        #region Monobehaviour Methods
        private void Awake()
        {
            instance = this;
            // The whole UI starts hidden, and Start only runs once something activates it. The
            // kills template is hidden too, and each clone is activated on its own.
            gameObject.SetActive(false);
            killsUI.SetActive(false);
        }

        private void Start()
        {
            // Reset(false) keeps names already in the pool and only tops it up. The default
            // Reset() clears the pool first, fixed names included.
            Reset(false);
        }
        #endregion

        public void Reset(bool clearFirst = true)
        {
            if (clearFirst)
            {
                enemyNicknames.Clear();
            }

            BuildNicknameList();
            ShowPlayersAlive(100);
        }

        private void BuildNicknameList()
        {
            if (ScriptDefines.STEAM_BUILD)
            {
                AddSteamUserNames();
            }

            // For example, with the 19 fixed names and no Steam friends, 81 generated names are
            // added. If Steam names already push the pool past 100, none are added.
            while (enemyNicknames.Count < 100)
            {
                // Each generated name joins 2 or 3 words from randomNicknames and appends a number
                // from 0 to 9999.
                enemyNicknames.Add(CustomString.RandomCombinationOf(randomNicknames, Random.Range(2, 4)) + Random.Range(0, 10000));
            }
        }

        private void AddSteamUserNames()
        {
            var friends = SteamLoader.GetSteamFriends(false);
            for (int i = 0; i < friends.Count; i++)
            {
                enemyNicknames.Add(SteamLoader.GetSteamFriendName(friends[i]));
            }
        }

        public void ShowMessage(string message)
        {
            messageText.text = message;
            messageText.GetComponent<Animation>().Play();
        }

        public void ShowPlayersAlive(int alive)
        {
            numAliveText.text = alive.ToString();
        }

        public void ShowPlayerDead(bool playerDidKill, bool killedByBlue)
        {
            // With one or no names left, no entry is shown, since a kill message may need two
            // different pool names.
            if (enemyNicknames.Count > 1)
            {
                // Destroyed entries are dropped before re-stacking so they take no slot.
                activeKillsUIs.RemoveAll(x => x == null);

                var newKillsUI = Instantiate(killsUI);
                newKillsUI.SetActive(true);
                newKillsUI.transform.SetParent(killsParent);
                activeKillsUIs.Insert(0, newKillsUI);

                var text = newKillsUI.GetComponentInChildren<TextMeshPro>();
                text.SetText(GenerateKilledMessage(playerDidKill, killedByBlue));

                foreach (var kUI in activeKillsUIs)
                {
                    // The position comes from each entry's current index, so every new entry
                    // shifts all older ones up by one step.
                    kUI.transform.localPosition = new Vector2(0, activeKillsUIs.IndexOf(kUI) * KILLS_UI_SPACING);
                }

                CustomCoroutine.WaitThenExecute(3.5f, () =>
                {
                    newKillsUI.GetComponent<Animation>().Play();
                    Destroy(newKillsUI, 0.5f);
                }, false);
            }
        }

        private string GenerateKilledMessage(bool playerDidKill, bool killedByBlue)
        {
            // The victim is removed so it never dies twice. The killer picked below stays in the
            // pool and can be picked again.
            var name1 = enemyNicknames[Random.Range(0, enemyNicknames.Count)];
            enemyNicknames.Remove(name1);

            string name2 = string.Empty;
            if (playerDidKill)
            {
                name2 = Localization.LocalizeText("Lazarus");
            }
            else if (killedByBlue)
            {
                name2 = Localization.LocalizeText("The Blue");
            }
            else
            {
                name2 = enemyNicknames[Random.Range(0, enemyNicknames.Count)];
            }

            if (killedByBlue)
            {
                var format = Localization.LocalizeText("{0} killed {1}");
                // A zone kill shows only the two names, with no weapon or remaining count.
                return string.Format(format, TextColorUtil.ColorString(name2, TextColorUtil.BLUE_COLOR), TextColorUtil.ColorString(name1, TextColorUtil.GOLD_COLOR));
            }

            string weapon = string.Empty;
            if (playerDidKill)
            {
                // The player's weapon prefab name has "Ally" removed and then goes through
                // CustomString.SpaceCamelCase before it is localized.
                weapon = Player.instance.Humanoid.EquippedWeapon.prefabName;
                weapon = weapon.Replace("Ally", string.Empty);
                weapon = Localization.LocalizeText(CustomString.SpaceCamelCase(weapon));
            }
            else
            {
                // Random.Range(0, 6) yields 0 to 5, so one of the six cases always sets a weapon.
                switch(Random.Range(0, 6))
                {
                    case 0:
                        weapon = Localization.LocalizeText("Frying Pan");
                        break;
                    case 1:
                        weapon = Localization.LocalizeText("LMG");
                        break;
                    case 2:
                        weapon = Localization.LocalizeText("Bare Hands");
                        break;
                    case 3:
                        weapon = Localization.LocalizeText("Sniper");
                        break;
                    case 4:
                        weapon = Localization.LocalizeText("Shotgun");
                        break;
                    case 5:
                        weapon = Localization.LocalizeText("A Stern Glance");
                        break;
                }
            }
            
            var format1 = Localization.LocalizeText("{0} killed {1} with {2}");
            var format2 = Localization.LocalizeText("{0} left");
            format1 = string.Format(format1, TextColorUtil.ColorString(name2, TextColorUtil.GOLD_COLOR), TextColorUtil.ColorString(name1, TextColorUtil.GOLD_COLOR), weapon);
            // The remaining count is read from the counter text. ShowPlayersAlive must therefore
            // run before ShowPlayerDead, as OnEnemyKilled does.
            format2 = string.Format(format2, numAliveText.text);

            return format1 + " - " + format2;
        }
    }
}
