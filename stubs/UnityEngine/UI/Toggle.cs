// Stand-in for UnityEngine.UI.Toggle: an on/off control; a change of isOn sends onValueChanged.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        private bool on = true;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (value == on)
                {
                    return;
                }
                // Unity would also update a toggle group and fade the checkmark here.
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }
}
