using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Saved checkpoint of one scene: completed sequences, saved object states, squad positions
    /// and the weapons lying loose in it.
    /// </summary>
    [System.Serializable]
    public class SceneState
    {
        /// <summary>
        /// State of one BaseSceneSavedObject, matched by its saveLoadID.
        /// </summary>
        [System.Serializable]
        public class SceneObjectState
        {
            public int id;
            public bool boolVal;
            public int intVal;
        }

        /// <summary>
        /// Position of one squad member, in SquadManager.Squad order.
        /// </summary>
        [System.Serializable]
        public class SquadState
        {
            public Vector2 pos;
        }

        /// <summary>
        /// A weapon lying loose in the scene, respawned from its prefab.
        /// </summary>
        [System.Serializable]
        public class WeaponState
        {
            public string prefabName;
            public Vector2 pos;
            public float rotation;
        }

        public string sceneId;
        public List<string> completedSequences = new List<string>();
        public List<SceneObjectState> objectStates = new List<SceneObjectState>();
        public List<SquadState> squadStates = new List<SquadState>();
        public List<WeaponState> weaponStates = new List<WeaponState>();
    }
}
