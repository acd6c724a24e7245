/*
 * Maps an impacted GameObject to a sound id by checking its name for each entry's substring, in
 * list order. It tries a case-sensitive search first, then a case-insensitive one, and falls back
 * to the serialized defaultImpactSound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class ImpactSoundsLookup : MonoBehaviour
    {
        #region Inner Instances
        public const string DEFAULT_IMPACT_SOUND = "Footsteps_Metal 4";

        [Serializable]
        public class ImpactSoundEntry
        {
            public string impactedObjectName;
            public string soundId;
        }
        #endregion

        #region Singleton
        public static ImpactSoundsLookup instance;
        #endregion

        #region Serialized Fields
		[SerializeField] private string defaultImpactSound;
        [SerializeField] private List<ImpactSoundEntry> entries;
        #endregion

        #region Monobehaviour Methods
        private void Awake()
        {
            instance = this;
        }
        #endregion

        public string GetSoundIdForImpact(GameObject impactObj)
        {
            // The first matching entry in list order wins. An entry with an empty name matches
            // every object.
            var match = entries.Find(x => impactObj.name.Contains(x.impactedObjectName));
            if (match == null)
            {
                // The second pass ignores case. For example, an entry "crate" matches an object
                // named "WoodCrate".
                match = entries.Find(x => impactObj.name.ToLower().Contains(x.impactedObjectName.ToLower()));
            }
            
            return match != null ? match.soundId : defaultImpactSound;
        }
    }
}
