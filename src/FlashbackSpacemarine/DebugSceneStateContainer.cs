using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Asset holding a ready-made scene state, which the chapter select presets add to the save.
    /// </summary>
    public class DebugSceneStateContainer : ScriptableObject
    {
        public SceneState state;
    }
}
