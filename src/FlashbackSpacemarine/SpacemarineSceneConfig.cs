using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Configures scene state depending on which missions have been completed or contributes to the scene in some way that must be regulated every scene load.
    /// </summary>
    public class SpacemarineSceneConfig : MonoBehaviour
    {
        /// <summary>
        /// Keeps only the first instance alive; any later one, for example from a reloaded scene,
        /// destroys its own GameObject so the settings are applied once.
        /// </summary>
        public bool configEnabled;

        [Header("Scene Config")]
        public bool saveLoadEnabled;        
        public List<string> addFlags = new List<string>();

        private static SpacemarineSceneConfig instance;

        private void Awake()
        {
            if(instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }
    }
}
