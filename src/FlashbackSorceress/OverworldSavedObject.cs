/*
 * Ties a GameObject's active state to a record in the save data, looked up by the string form of
 * saveLoadID. On Start, an existing record is applied to the object; otherwise a new record is
 * created from the object's current state. SaveDisabled and SaveEnabled change the object and its
 * record together, and both need that record to exist.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldSavedObject : SaveLoadable
    {
        public bool initialStateIsDisabled;
        protected virtual void Start()
        {
            var state = GetState();
            if (state != null)
            {
                gameObject.SetActive(state.active);
            }
            else
            {
                InitializeState();
            }
        }

        public void InitializeState()
        {
            // The check prevents a second record with the same id from being added when the object
            // is already known.
            if (GetState() == null)
            {
                OverworldObjectState state = new OverworldObjectState();
                state.id = this.saveLoadID.ToString();
                state.active = this.gameObject.activeSelf;

                GameData.SorceressData.objectStates.Add(state);
                // The record is added before this call because SaveDisabled finds it through
                // GetState.
                if (initialStateIsDisabled)
                    SaveDisabled();
            }
        }

        public void SaveDisabled()
        {
            gameObject.SetActive(false);
            GetState().active = false;
        }

        public void SaveEnabled()
        {
            gameObject.SetActive(true);
            GetState().active = true;
        }

        public OverworldObjectState GetState()
        {
            // Linear search by id string; it returns null when no record matches.
            return GameData.SorceressData.objectStates.Find(x => x.id == this.saveLoadID.ToString());
        }
    }
}
