/*
 * Randomizes a humanoid's appearance once at Start. Independent random picks choose one head
 * sprite, one hand set, one body set and one leg set from inspector lists. The results are written
 * into the part renderers, Humanoid.HandSprites and HumanoidLegs. Each pick's index is drawn
 * separately, so any combination can occur.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class BattleRoyaleSprites : MonoBehaviour
    {
        #region Inner Instances
        [System.Serializable]
        private class BodySprites
        {
            /// <summary>
            /// One set supplies both arms, so the left and right arms always match.
            /// </summary>
            public Sprite torso, lowerArm, upperArm;
        }

        [System.Serializable]
        private class HandSprites
        {
            public Sprite closed, open;
        }

        [System.Serializable]
        private class LegSprites
        {
            public Sprite forward, back;
        }
        #endregion

        #region Serialized Fields
        [Header("Body References")]
        [SerializeField] private Humanoid humanoid;
        [SerializeField] private SpriteRenderer head, torso, lowerArmLeft, upperArmLeft, lowerArmRight, upperArmRight;
        [SerializeField] private HumanoidLegs legs;

        [Header("Sprites")]
        [SerializeField] private List<Sprite> headSprites;
        [SerializeField] private List<BodySprites> bodySprites;
        [SerializeField] private List<HandSprites> handSprites;
        [SerializeField] private List<LegSprites> legSprites;
        #endregion

        void Start()
        {
            ChooseSprites();
        }

        private void ChooseSprites()
        {
            // Random.Range with int bounds excludes Count, so every index drawn is valid. An empty
            // list would make the indexing throw.
            head.sprite = headSprites[Random.Range(0, headSprites.Count)];

            var handIndex = Random.Range(0, handSprites.Count);
            // Slot 0 gets the closed hand and slot 1 the open hand, so HandSprites needs at least
            // two entries.
            humanoid.HandSprites[0] = handSprites[handIndex].closed;
            humanoid.HandSprites[1] = handSprites[handIndex].open;

            var bodyIndex = Random.Range(0, bodySprites.Count);
            torso.sprite = bodySprites[bodyIndex].torso;
            lowerArmLeft.sprite = bodySprites[bodyIndex].lowerArm;
            upperArmLeft.sprite = bodySprites[bodyIndex].upperArm;
            lowerArmRight.sprite = bodySprites[bodyIndex].lowerArm;
            upperArmRight.sprite = bodySprites[bodyIndex].upperArm;

            var legIndex = Random.Range(0, legSprites.Count);
            // The foot-up and foot-down sprites are set to the same image, so HumanoidLegs'
            // walking poses for these characters differ only between front and back.
            legs.backLegFootDown = legSprites[legIndex].back;
            legs.backLegFootUp = legSprites[legIndex].back;
            legs.frontLegFootDown = legSprites[legIndex].forward;
            legs.frontLegFootUp = legSprites[legIndex].forward;
        }
    }
}
