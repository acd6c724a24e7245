/*
 * Orb pickup whose behaviour depends on orbNumber. Orb 1 can be taken only after the dragon's
 * saved record is inactive, orb 2 only after the sphinx's record is inactive, and orb 3 has no
 * requirement. Taking an orb restores health and mana, sets an "Orb<n>Found" flag, shows a colored
 * message and grants the item; orbs 1 and 3 also light the town teleporter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class PowerOrbInteractable : OverworldItemInteractable
    {
        [SerializeField] private int orbNumber = 1;
        [SerializeField] private OverworldTeleporter townTeleporter;
        /// <summary>
        /// Indexed as orbNumber - 1, so 1 is Red, 2 is Green and 3 is Blue.
        /// </summary>
        private enum OrbName
        {
            Red,
            Green,
            Blue
        }

        public override CursorType GetInteractionType()
        {
            // A locked orb 1 shows the dialogue cursor because clicking it runs dialogue, while a
            // locked orb 2 shows the default cursor because clicking it does nothing; every other
            // case falls through to the base cursor.
            switch (orbNumber)
            {
                case 1:
                    if (!DragonDefeated())
                        return CursorType.Dialogue;
                    break;
                case 2:
                    if (!SphinxDefeated())
                        return CursorType.Default;
                    break;
            }
            return base.GetInteractionType();
        }

        protected override void TryGrabItem()
        {
            switch (orbNumber)
            {
                case 1:
                    if (DragonDefeated())
                    {
                        GetOrb();
                        townTeleporter.SetOn(true);
                    }
                    else
                    {
                        // The refusal dialogue is spoken through the player's own DialogueSpeaker.
                        DialogueHandler.instance.RunEventById("FlashbackTryGrabOrb1", new List<DialogueSpeaker>()
                        {
                            OverworldPlayerController.instance.GetComponentInChildren<DialogueSpeaker>()
                        });
                    }

                    break;
                case 2:
                    if (SphinxDefeated())
                    {
                        GetOrb();
                    }

                    break;
                case 3:
                    GetOrb();
                    townTeleporter.SetOn(true);
                    break;
            }
        }

        private void GetOrb()
        {
            GameData.SorceressData.RestoreHealthAndMana();
            GameData.SorceressData.AddFlag("Orb" + orbNumber + "Found");
            AudioController.Instance.PlaySound("Orb_Pickup");
            // "B" stays as the color code when orbNumber falls outside 1 to 3. Example: orbNumber
            // 2 maps to Green, giving "G", the flag "Orb2Found" and the localized name "Green" in
            // the message.
            string orbColor = "B";
            switch ((OrbName)(orbNumber - 1))
            {
                case OrbName.Blue:
                    orbColor = "U";
                    break;
                case OrbName.Green:
                    orbColor = "G";
                    break;
                case OrbName.Red:
                    orbColor = "R";
                    break;
            }
            
            // The orb name is wrapped in a color tag and followed by the same tag as the default
            // code.
            BattleTextDisplayer.instance.ShowMessage(String.Format(Localization.LocalizeText("You found the {0} Orb of Power![w:0.3]"), "[c:" + orbColor + "]" + Localization.LocalizeText(((OrbName)(orbNumber - 1)).ToString()) + "[c:B]"));
            GotItem();
        }

        private bool SphinxDefeated()
        {
            OverworldObjectState state = GameData.SorceressData.objectStates.Find(x => x.id == SphinxBossEvent.SPHINX_SAVE_ID.ToString());
            // A boss record counts as defeated when it is inactive, which is how a boss saved as
            // disabled appears; the record must already exist.
            return !state.active;
        }
        
        private bool DragonDefeated()
        {
            // Same check against the record whose id is the string form of this fixed number.
            OverworldObjectState state = GameData.SorceressData.objectStates.Find(x => x.id == 54602.ToString());
            return !state.active;
        }
    }
}
