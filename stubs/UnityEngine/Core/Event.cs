// Stand-in for UnityEngine.Event (the immediate-mode GUI event): the current event's modifier keys,
// read from the stand-in's held keys.
namespace UnityEngine
{
    public sealed class Event
    {
        private static readonly Event currentEvent = new Event();

        public static Event current { get { return currentEvent; } }

        public bool shift { get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); } }
        public bool control { get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); } }
    }
}
