/*
 * Holds the player's collected patches as asset references and answers which patch types are owned
 * and how strong they are. Ownership checks are tied to the current scene, so patch effects apply
 * only within certain scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
    [Serializable]
    public class FighterFlashbackData
    {
        public List<ScriptableObjectReference> patchRefs = new List<ScriptableObjectReference>();

        public List<PatchData> Patches
        {
            // The list is rebuilt from patchRefs on every read, so repeated queries convert every
            // time.
            get { return ScriptableObjectReference.ConvertList<PatchData>(patchRefs); }
        }

        public void AddPatch(PatchData patch)
        {
            patchRefs.Add(new ScriptableObjectReference("Data/FlashbackFighter/Patches/", patch));
        }

        public bool HasPatchOfType(PatchType type)
        {
            // Reports no patch in the scene "flashback_fighter_5" or in any scene whose name lacks
            // "flashback_fighter", whatever is owned.
            if (SceneLoader.CurrentScene == "flashback_fighter_5" || !SceneLoader.CurrentScene.Contains("flashback_fighter"))
            {
                return false;
            }
            // The bool cast turns the first match into true if one was found and false if not.
            return (bool)Patches.Find(x => x.type == type);
        }

        public float GetPatchMagnitude(PatchType type)
        {
            // Not scene-gated, unlike HasPatchOfType. Returns 0 when the type is absent.
            PatchData patch = Patches.Find(x => x.type == type);
            if (patch != null)
            {
                return patch.magnitude;
            }
            return 0f;
        }
    }
}
