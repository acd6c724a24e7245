/*
 * Drives the second-floor scene through the first ally in the squad list. Start orders that ally
 * to its current position. CloseDoors plays every elevator animation. UnlockDoor walks the ally to
 * the lock waypoint, unlocks the door, and turns the lock rays green.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SecondFloorSceneSequence : SpacemarineSequencer
    {
        [Header("Second Floor")]
        [SerializeField] List<Animation> elevatorAnims;
        [SerializeField] DoorLock doorLock;
        [SerializeField] List<SpriteRenderer> lockRays;
        [SerializeField] Waypoint lockWaypoint;

        protected override void Start()
        {
            base.Start();
            // Uses the first ally, so the squad list must not be empty when the scene starts.
            AllyAI butler = SquadManager.instance.Allies[0];
            // Directs the ally to the spot it already stands on.
            butler.MoveToPoint(butler.transform.position, true);
        }

        public IEnumerator CloseDoors()
        {
            foreach(Animation anim in elevatorAnims)
            {
                anim.Play();
            }
            yield break;
        }

        public IEnumerator UnlockDoor()
        {
            AllyAI butler = SquadManager.instance.Allies[0];
            butler.ForceLookTarget(lockWaypoint.transform.position);
            yield return new WaitForSeconds(.5f);
            // Yielded, so the sound and the unlock wait until the ally reaches the waypoint.
            yield return StartCoroutine(MoveSquadmemberTo(butler, lockWaypoint.transform.position));

            yield return new WaitForSeconds(.25f);
            AudioController.Instance.PlaySound("Spinning_Lock");

            doorLock.SetLocked(false);
            foreach(SpriteRenderer ray in lockRays)
            {
                // Every ray is recoloured right after the unlock.
                ray.color = TextColorUtil.GREEN_COLOR;
            }
        }
    }
}
