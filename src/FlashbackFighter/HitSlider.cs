using UnityEngine;

namespace FlashbackFighter
{
    /// <summary>
    /// Timing bar of the champion dummy's eyeball phase: a marker slides back and forth along the
    /// bar, and a strike only lands while the marker is inside the hit zone. It hides itself once
    /// registered; the dummy shows it when the phase starts.
    /// </summary>
    public class HitSlider : MonoBehaviour
    {
        public static HitSlider instance;

        [SerializeField] private Transform slider;
        [SerializeField] private Transform hitZone;
        [SerializeField] private float barHalfWidth = 2f;
        [SerializeField] private float hitZoneHalfWidth = 0.4f;

        /// <summary>
        /// Marker speed along the bar in units per second.
        /// </summary>
        public float slideSpeed = 2f;

        private float slideDistance;

        public bool WithinHitBounds
        {
            get { return Mathf.Abs(slider.localPosition.x - hitZone.localPosition.x) <= hitZoneHalfWidth; }
        }

        private void Awake()
        {
            instance = this;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Called on every strike in the eyeball phase, hit or miss: the hit zone moves to a new
        /// random place on the bar.
        /// </summary>
        public void ConfirmInput()
        {
            float x = Random.Range(-barHalfWidth + hitZoneHalfWidth, barHalfWidth - hitZoneHalfWidth);
            hitZone.localPosition = new Vector3(x, hitZone.localPosition.y, hitZone.localPosition.z);
        }

        private void Update()
        {
            if (InGameOptions.Paused) return;
            // The marker bounces between the two ends of the bar.
            slideDistance += slideSpeed * Time.deltaTime;
            float x = Mathf.PingPong(slideDistance, barHalfWidth * 2f) - barHalfWidth;
            slider.localPosition = new Vector3(x, slider.localPosition.y, slider.localPosition.z);
        }
    }
}
