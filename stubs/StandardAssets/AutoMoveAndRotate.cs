// Stand-in for UnityStandardAssets.Utility.AutoMoveAndRotate (Unity Standard Assets): moves and turns its transform at set rates.
using System;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    /// <summary>
    /// Each Update, moves its transform by moveUnitsPerSecond and turns it by
    /// rotateDegreesPerSecond, both scaled by the frame time and taken in their own space.
    /// </summary>
    public class AutoMoveAndRotate : MonoBehaviour
    {
        public Vector3andSpace moveUnitsPerSecond = new Vector3andSpace();
        public Vector3andSpace rotateDegreesPerSecond = new Vector3andSpace();

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            transform.Translate(moveUnitsPerSecond.value * deltaTime, moveUnitsPerSecond.space);
            transform.Rotate(rotateDegreesPerSecond.value * deltaTime, rotateDegreesPerSecond.space);
        }

        /// <summary>
        /// A rate vector and the space it applies in.
        /// </summary>
        [Serializable]
        public class Vector3andSpace
        {
            public Vector3 value;
            public Space space = Space.Self;
        }
    }
}
