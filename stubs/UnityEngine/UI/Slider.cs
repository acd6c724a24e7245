// Stand-in for UnityEngine.UI.Slider: a value kept between minValue and maxValue (whole numbers if
// asked); a change of value sends onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float current;
        private float min;
        private float max = 1f;
        private bool whole;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                Set(current);
            }
        }

        public bool wholeNumbers
        {
            get { return whole; }
            set
            {
                whole = value;
                Set(current);
            }
        }

        public float value
        {
            get { return current; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float next = Mathf.Clamp(input, min, max);
            if (whole)
            {
                next = Mathf.Round(next);
            }
            if (next == current)
            {
                return;
            }
            // Unity also moves the fill and handle here; in this stub only the number and the
            // event change.
            current = next;
            onValueChanged.Invoke(next);
        }

        public class SliderEvent : UnityEvent<float>
        {
        }
    }
}
