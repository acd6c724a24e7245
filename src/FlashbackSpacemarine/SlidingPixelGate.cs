/*
 * Carries a pixel gate along a vertical track as a pushable and snaps it to listed stop positions.
 * Each Update checks whether the body is within 0.1 units of a stop. Arriving at a stop snaps and
 * records it, and leaving one disables the gate. While the body is at a stop, the gate's colliders
 * stay on only if its pixel collider doesn't overlap blockingPixelCollider. Only the stop index is
 * saved, and on load it goes back through the same snap path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SlidingPixelGate : SpacemarinePushable
    {
        [Header("Sliding Gate")]
        [SerializeField] private PixelGateVolume gate;
        [SerializeField] private List<Vector2> stopPositions;
        [SerializeField] private Collider2D blockingPixelCollider;

        private int currentStopPosition;
        private bool wasAtStopPos;

        protected override void SetStateData(SceneState.SceneObjectState state)
        {
            // A gate left between stops is saved with the last stop it reached.
            state.intVal = currentStopPosition;
        }

        public override void ApplyStateData(SceneState.SceneObjectState state)
        {
            OnStopAtStop(state.intVal);
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) return;

            base.Update();
            bool atStop = false;
            int atStopIndex = 0;
            for (int i = 0; i < stopPositions.Count; i++)
            {
                Vector2 stopPos = stopPositions[i];
                // The first stop within 0.1 units wins; distances are measured in local space,
                // like the stored positions.
                if (Vector2.Distance(pushable.transform.localPosition, stopPos) < 0.1f)
                {
                    atStop = true;
                    atStopIndex = i;
                    break;
                }
            }

            // Arrival and departure are detected against wasAtStopPos, so the snap and the sound
            // happen once per arrival.
            if (atStop && !wasAtStopPos)
            {
                OnStopAtStop(atStopIndex);
            }
            else if (!atStop && wasAtStopPos)
            {
                OnMoveFromStop();
            }

            if (atStop)
            {
                //don't allow pixel spacemarine to go through and get big if there isn't room
                gate.SetCollisionEnabled(!PixelColliderBlocked());
            }

            wasAtStopPos = atStop;
            ClampPosition();

            var rb = pushable.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // The body is fully frozen while the hero is in pixel form or converting;
                // otherwise only x is frozen, so it slides vertically.
                rb.constraints = SpacemarineRPGManager.IsPixelMode || gate.Converting ? 
                    RigidbodyConstraints2D.FreezeAll : RigidbodyConstraints2D.FreezePositionX;
                rb.freezeRotation = true;
            }
        }
        
        private bool PixelColliderBlocked()
        {
            //some gates don't need to avoid another, e.g. left gate in the second gate solve
            if (blockingPixelCollider == null)
            {
                return false;
            }

            return gate.PixelCollider.bounds.Intersects(blockingPixelCollider.bounds);
        }

        private void ClampPosition()
        {
            // Starting from opposite extremes lets the first stop set both bounds; stops at y 0, 3
            // and -2 give a clamp range of -2 to 3, and x is not clamped.
            float max = float.MinValue;
            float min = float.MaxValue;
            foreach (var stopPos in stopPositions)
            {
                if (stopPos.y < min)
                {
                    min = stopPos.y;
                }
                if (stopPos.y > max)
                {
                    max = stopPos.y;
                }
            }

            float y = Mathf.Clamp(pushable.transform.localPosition.y, min, max);
            pushable.transform.localPosition = new Vector2(pushable.transform.localPosition.x, y);
        }

        //a solution has occurred
        private void OnStopAtStop(int stopPosIndex)
        {
            //don't allow pixel spacemarine to go through and get big if there isn't room
            gate.SetCollisionEnabled(!PixelColliderBlocked());

            currentStopPosition = stopPosIndex;
            // Snapping exactly onto the stop and zeroing velocity keeps the 0.1 test true on the
            // next frame, so the arrival isn't repeated.
            pushable.transform.localPosition = stopPositions[stopPosIndex];
            pushable.velocity = Vector2.zero;

            if (Time.timeSinceLevelLoad > 1) //avoid loading sound
            {
                AudioController.Instance.PlaySound("heavy_tap");
            }
        }

        //solution broken
        private void OnMoveFromStop()
        {
            // Leaves the gate alone during a conversion or in pixel form; otherwise moving off a
            // stop disables both gate colliders.
            if (!gate.Converting && !SpacemarineRPGManager.IsPixelMode)
            {
                gate.SetCollisionEnabled(false);
            }
        }
    }
}
