/*
 * Holds inspector settings for how a scene begins, all as public fields, and keeps a single live
 * instance through a static reference set in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldSceneConfig : MonoBehaviour
    {
        public bool configEnabled = false;
        
        [Header("Scene Config")]
        public bool saveLoadEnabled = false;
        public bool addTutorialFlag = false;
        public bool startInTown = false;

        public List<String> addFlags = new List<String>();
        public List<ItemData> addItems = new List<ItemData>();

        public bool addLazarus = false;
        public int numOrbsCollected = 0;
        public bool clearInventory = false;

        private static OverworldSceneConfig instance;
        private void Awake()
        {
            // A later instance destroys its entire GameObject, not just this component, so any
            // other components on that object are removed as well.
            if (instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            instance = this;
        }
    }
}
