/*
 * An enemy that stays where it is until it first shows inside the camera frame, then heads for the
 * first patrol point and stays in fleeing mode for good.
 */
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
    public class FleeingAI : EnemyAI
    {
        private bool fleeing;

        private void Update()
        {
            if( InGameOptions.Paused )
                return;

            if (!fleeing)
            {
                if (SpacemarineCameraController.instance.PointIsWithinFrame(transform.position, 0.0f))
                {
                    fleeing = true;
                }
            }
            else
            {
                // Once fleeing, an empty patrol list leaves it standing still.
                if (patrolPattern.Count > 0)
                {
                    // Move and look targets are the same point, so it faces where it runs.
                    moveTarget = lookTarget = (Vector2)patrolPattern[0].position;
                    UpdateMoveAndLook();
                }
            }
        }
    }
}
