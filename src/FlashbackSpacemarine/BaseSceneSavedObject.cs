using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Scene object whose state SceneStateManager saves and restores, matched by saveLoadID.
    /// Subclasses fill and read the state; by default nothing is stored.
    /// </summary>
    public class BaseSceneSavedObject : SaveLoadable
    {
        public SceneState.SceneObjectState GetStateData()
        {
            SceneState.SceneObjectState state = new SceneState.SceneObjectState();
            state.id = saveLoadID;
            SetStateData(state);
            return state;
        }

        protected virtual void SetStateData(SceneState.SceneObjectState state)
        {

        }

        public virtual void ApplyStateData(SceneState.SceneObjectState state)
        {

        }
    }
}
