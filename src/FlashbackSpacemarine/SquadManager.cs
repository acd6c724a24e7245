/*
 * Gathers the humanoids under this object when it wakes and keeps the ones with an AllyAI as
 * allies. It issues squad-wide commands on them: stop, teleport to a waypoint, or walk to a
 * waypoint as a coroutine. Only allies that the waypoint gives a position to are moved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SquadManager : MonoBehaviour
    {
        public static SquadManager instance;

        public List<Humanoid> Squad { get { return squad; } }
        public List<AllyAI> Allies { get { return allies; } }

        private List<Humanoid> squad = new List<Humanoid>();
        private List<AllyAI> allies = new List<AllyAI>();

        private void Awake()
        {
            // Each Awake overwrites the static instance, so the manager that woke last is the one
            // other code reaches.
            instance = this;
            squad = new List<Humanoid>(GetComponentsInChildren<Humanoid>());
            foreach(Humanoid h in squad)
            {
                AllyAI ally = h.GetComponent<AllyAI>();
                if(ally != null)
                {
                    allies.Add(ally);
                }
            }
        }

        /// <summary>
        /// Returns the first ally whose object name contains the given text, or null if none
        /// matches.
        /// </summary>
        public AllyAI GetAllyByName(string name)
        {
            return allies.Find(x => x.gameObject.name.Contains(name));
        }

        /// <summary>
        /// Stops the movement of every squad member immediately 
        /// </summary>
        public void CancelSquadMovement()
        {
            // StopAllCoroutines only ends coroutines started on this component, so
            // MoveSquadToWaypoint stops here only if it was started through this manager.
            StopAllCoroutines();
            foreach(AllyAI ai in Allies)
            {
                // Telling each ally to move to where it already stands halts it in place.
                ai.MoveToPoint(ai.transform.position, false);
            }
        }

        /// <summary>
        /// Teleports every squad member to the waypoint's assigned positions
        /// </summary>
        public void TeleportSquadToPoint(Waypoint waypoint, bool includingPlayer = false)
        {
            foreach (AllyAI ai in Allies)
            {
                if (waypoint.HasPositionForAlly(ai))
                {
                    Vector2 position = waypoint.GetPositionForAlly(ai);
                    ai.transform.position = position;
                    ai.MoveToPoint(position, false);
                }
            }
            if(includingPlayer)
            {
                // The player goes to the waypoint's own position, not to an ally slot, and the
                // camera snaps so it doesn't pan there.
                Player.instance.transform.position = waypoint.transform.position;
                SpacemarineCameraController.instance.MoveDirectlyToPlayer();
            }
        }

        /// <summary>
        /// Moves all squad members that have a position at the waypoint. Is able to 'lead' the player by setting the point to which the AI will continually guide them back to
        /// </summary>
        public IEnumerator MoveSquadToWaypoint(Waypoint waypoint, bool leadingPlayer = false)
        {
            // Collected first so the arrival check below only waits on the allies this waypoint
            // actually moves.
            List<AllyAI> affectedAllies = new List<AllyAI>();
            foreach (AllyAI ai in Allies)
            {
                if (waypoint.HasPositionForAlly(ai))
                {
                    affectedAllies.Add(ai);
                }
            }
            foreach (AllyAI ally in affectedAllies)
            {
                Vector2 point = waypoint.GetPositionForAlly(ally);
                ally.MoveToPoint(point, false);
                if (waypoint.allyLookTarget != null)
                {
                    ally.ForceLookTarget(waypoint.allyLookTarget.position);
                }
                if (leadingPlayer)
                {
                    ally.SetLeadingPlayerTo(point);
                }
                else
                {
                    // Writes the same zero target that the end of the coroutine sets after
                    // leading, so an ally still leading from an earlier call stops doing so.
                    ally.SetLeadingPlayerTo(Vector2.zero);
                }
                // The delay also follows the last ally, so arrival polling begins one delay after
                // the final order.
                yield return new WaitForSeconds(waypoint.WaitBetweenAlliesDelay);
            }
            bool squadReachedWaypoint = false;
            // Checks every frame until all moved allies report they have arrived, and never ends
            // if one never does. With no allies moved, it finishes after one frame.
            while (!squadReachedWaypoint)
            {
                squadReachedWaypoint = true;
                foreach (AllyAI ally in affectedAllies)
                {
                    if (!ally.DestinationReached)
                    {
                        squadReachedWaypoint = false;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            if (leadingPlayer)
            {
                foreach (AllyAI ally in affectedAllies)
                {
                    ally.SetLeadingPlayerTo(Vector2.zero);
                }
            }
        }
    }
}
