using UnityEngine;

namespace FlashbackBarkeep
{
    /// <summary>
    /// A bar customer: walks from where it starts to its spot at the counter and, if it orders,
    /// waits there for a drink. Once served it walks back out and is destroyed. With no counter
    /// spot it stays where it stands.
    /// </summary>
    public class BarPatron : MonoBehaviour
    {
        [SerializeField]
        private Transform counterSpot;
        [SerializeField]
        private float walkSpeed = 1.5f;
        [SerializeField]
        private bool ordersDrink = true;
        [SerializeField]
        private GameObject orderBubble;

        private Vector3 entrance;
        private bool arrived;
        private bool served;

        public Transform CounterSpot
        {
            get { return counterSpot; }
        }

        /// <summary>
        /// Standing at the counter with an order not yet served.
        /// </summary>
        public bool WaitingForDrink
        {
            get { return ordersDrink && arrived && !served; }
        }

        private void Start()
        {
            entrance = transform.position;
        }

        public void SetCounterSpot(Transform spot)
        {
            counterSpot = spot;
        }

        public void Serve()
        {
            served = true;
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            Vector3 target = served || counterSpot == null ? entrance : counterSpot.position;
            transform.position = Vector3.MoveTowards(transform.position, target, walkSpeed * Time.deltaTime);
            arrived = !served && transform.position == target;

            if (orderBubble != null)
            {
                orderBubble.SetActive(WaitingForDrink);
            }

            if (served && transform.position == entrance)
            {
                Destroy(gameObject);
            }
        }
    }
}
