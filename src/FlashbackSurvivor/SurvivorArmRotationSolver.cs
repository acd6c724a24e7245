/*
 * Poses the survivor's arm every unpaused frame from the cursor's angle around this object. The
 * angle becomes a height value from 0 to 1. That value is eased toward at a fixed speed and used
 * to blend the arm, elbow and forearm joints between configs 1 and 2. FireWeapon plays a gunshot
 * and shows both muzzle flares for 0.1 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SurvivorArmRotationSolver : MonoBehaviour
    {
        [Serializable]
        public class JointsConfig
        {
            public float minHeight;
            public List<JointInfo> joints = new List<JointInfo>();
        }

        [Serializable]
        public class JointInfo
        {
            public Transform joint;
            public Vector2 position;
            public float rotation;
        }

        public Transform root;
        public List<JointsConfig> joints = new List<JointsConfig>();
        private const float SPEED = 10;
        /// <summary>
        /// Both start at 0.5, the middle of the blend, until the first Update.
        /// </summary>
        private float intendedH = 0.5f;
        private float currentH = 0.5f;
        public SpriteRenderer flare1;
        public SpriteRenderer flare2;

        public void FireWeapon()
        {
            AudioController.Instance.PlaySound("gunfire");
            flare1.enabled = flare2.enabled = true;
            CustomCoroutine.WaitThenExecute(0.1f, CompleteShot);
        }

        private void CompleteShot()
        {
            flare1.enabled = flare2.enabled = false;
        }

        void Update()
        {
            // Do not update when the game is paused
            if (InGameOptions.Paused) return;

            Vector2 curPos = Cursor.instance.transform.position;
            // The constant is 180/π, which turns the radian angle into degrees. 90 is then added,
            // and a result past 360 is wrapped back once.
            var angle = 57.29578f * CustomMath.GetAngleOnCircle(transform.position, curPos) + 90;
            if (angle > 360) 
                angle -= 360;
            if (root.localScale.x < 0)
            {
                // When the root is flipped, the angle is mirrored so both facings use the same
                // scale; for example, 100 becomes 260.
                angle = 360-angle;
            }
            // Angles from 60 to 170 map to 0 to 1, and angles outside that range are clamped. For
            // example, 115 gives (115-60)/110 = 0.5, and 40 gives 0.
            intendedH = Mathf.Clamp((angle - 60) / (170 - 60), 0, 1);
            // Each frame closes deltaTime*10 of the remaining gap, about a sixth at 60 frames per
            // second. A factor of 1 or more makes Lerp land directly on the target.
            currentH = Mathf.Lerp(currentH, intendedH, Time.deltaTime * SPEED);
            LerpJointConfigs(1, 2, currentH);
        }

        private void LerpJointConfigs(int i1, int i2, float heightValue)
        {
            // Each config needs at least three joints, in the order arm, elbow, forearm. The
            // Transforms come from config i1, while config i2 only supplies target positions and
            // rotations.
            Transform arm = joints[i1].joints[0].joint, elbow = joints[i1].joints[1].joint, forearm = joints[i1].joints[2].joint;
            arm.localPosition = Vector2.Lerp(joints[i1].joints[0].position, joints[i2].joints[0].position, heightValue);
            elbow.localPosition = Vector2.Lerp(joints[i1].joints[1].position, joints[i2].joints[1].position, heightValue);
            forearm.localPosition = Vector2.Lerp(joints[i1].joints[2].position, joints[i2].joints[2].position, heightValue);
            float armRot = Mathf.Lerp(joints[i1].joints[0].rotation, joints[i2].joints[0].rotation, heightValue);
            float elbowRot = Mathf.Lerp(joints[i1].joints[1].rotation, joints[i2].joints[1].rotation, heightValue);
            float forearmRot = Mathf.Lerp(joints[i1].joints[2].rotation, joints[i2].joints[2].rotation, heightValue);
            // Only the z angle is set; the x and y rotations are reset to zero.
            arm.localRotation = Quaternion.Euler(0, 0, armRot);
            elbow.localRotation = Quaternion.Euler(0, 0, elbowRot);
            forearm.localRotation = Quaternion.Euler(0, 0, forearmRot);
        }
    }
}
