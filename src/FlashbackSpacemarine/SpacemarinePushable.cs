using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// A body the player moves by walking into it (layer "PlayerPushable"); subclasses read
    /// whether it is sliding.
    /// </summary>
    public class SpacemarinePushable : BaseSceneSavedObject
    {
        [SerializeField]
        protected Rigidbody2D pushable;

        private const float MOVING_SPEED = 0.1f;

        private bool moving;

        /// <summary>
        /// True while the body slides faster than a tenth of a unit per second.
        /// </summary>
        protected bool Moving { get { return moving; } }

        protected virtual void Update()
        {
            moving = pushable.velocity.magnitude > MOVING_SPEED;
        }
    }
}
