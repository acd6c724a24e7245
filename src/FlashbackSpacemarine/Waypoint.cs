using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// A point the squad moves or teleports to. Each ally's spot is a child named after the
    /// ally's speakerId; the waypoint's own position is where the player is placed.
    /// </summary>
    public class Waypoint : MonoBehaviour
    {
        /// <summary>
        /// Where allies look once they arrive; may be left empty.
        /// </summary>
        public Transform allyLookTarget;

        [SerializeField]
        private float waitBetweenAlliesDelay;

        /// <summary>
        /// Seconds between sending one ally and the next.
        /// </summary>
        public float WaitBetweenAlliesDelay { get { return waitBetweenAlliesDelay; } }

        public bool HasPositionForAlly(AllyAI ally)
        {
            return GetAllyPoint(ally) != null;
        }

        public Vector2 GetPositionForAlly(AllyAI ally)
        {
            return GetAllyPoint(ally).position;
        }

        private Transform GetAllyPoint(AllyAI ally)
        {
            return transform.Find(ally.GetComponent<Humanoid>().speakerId);
        }
    }
}
