// The stand-in's input state, behind UnityEngine.Input, and the setters the host and tests use.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>A set of keys or buttons: pressed ones are down for one frame and released the next.</summary>
    public sealed class InputSet
    {
        private readonly HashSet<string> held = new HashSet<string>();
        private readonly HashSet<string> down = new HashSet<string>();
        private readonly HashSet<string> up = new HashSet<string>();
        private readonly HashSet<string> queuedPress = new HashSet<string>();
        private readonly HashSet<string> queuedHold = new HashSet<string>();
        private readonly HashSet<string> queuedRelease = new HashSet<string>();
        private readonly HashSet<string> releaseNextFrame = new HashSet<string>();

        /// <summary>Down in the next frame, released in the frame after.</summary>
        public void Press(string name) { queuedPress.Add(name); }
        /// <summary>Down in the next frame and held until Release.</summary>
        public void Hold(string name) { queuedHold.Add(name); }
        /// <summary>Released in the next frame.</summary>
        public void Release(string name) { queuedRelease.Add(name); }

        internal bool Held(string name) { return held.Contains(name); }
        internal bool Down(string name) { return down.Contains(name); }
        internal bool Up(string name) { return up.Contains(name); }
        internal bool AnyHeld() { return held.Count > 0; }
        internal bool AnyDown() { return down.Count > 0; }

        /// <summary>Moves the queued changes into this frame's state.</summary>
        internal void NextFrame()
        {
            down.Clear();
            up.Clear();
            queuedRelease.UnionWith(releaseNextFrame);
            releaseNextFrame.Clear();
            foreach (string name in queuedRelease)
            {
                if (held.Remove(name))
                {
                    up.Add(name);
                }
            }
            queuedRelease.Clear();
            foreach (string name in queuedHold)
            {
                if (held.Add(name))
                {
                    down.Add(name);
                }
            }
            foreach (string name in queuedPress)
            {
                if (held.Add(name))
                {
                    down.Add(name);
                }
                releaseNextFrame.Add(name);
            }
            queuedHold.Clear();
            queuedPress.Clear();
        }

        internal void Clear()
        {
            held.Clear(); down.Clear(); up.Clear();
            queuedPress.Clear(); queuedHold.Clear(); queuedRelease.Clear(); releaseNextFrame.Clear();
        }
    }

    public static class Keys
    {
        public static void Press(KeyCode key) { InputState.Keys.Press(key.ToString()); }
        public static void Hold(KeyCode key) { InputState.Keys.Hold(key.ToString()); }
        public static void Release(KeyCode key) { InputState.Keys.Release(key.ToString()); }

        /// <summary>Gives the text as the next frame's Input.inputString ("\n" for Enter, "\b" for Backspace).</summary>
        public static void Type(string text) { InputState.queuedTyped += text; }
    }

    public static class Buttons
    {
        public static void Press(string button) { InputState.Buttons.Press(button); }
        public static void Hold(string button) { InputState.Buttons.Hold(button); }
        public static void Release(string button) { InputState.Buttons.Release(button); }
    }

    public static class Mouse
    {
        /// <summary>The pointer in screen pixels, (0,0) at the bottom left.</summary>
        public static Vector3 Position
        {
            // The position stays where it was last set (zero after a reset), as nothing else moves
            // it, unlike Unity's, which follows the real pointer.
            get { return InputState.mousePosition; }
            set { InputState.mousePosition = value; }
        }

        public static void Press(int button) { InputState.Keys.Press("Mouse" + button); }
        public static void Hold(int button) { InputState.Keys.Hold("Mouse" + button); }
        public static void Release(int button) { InputState.Keys.Release("Mouse" + button); }

        /// <summary>Turns the wheel by the given amount for the next frame.</summary>
        public static void Scroll(float amount) { Axes.SetForOneFrame("Mouse ScrollWheel", amount); }
    }

    public static class Axes
    {
        /// <summary>Holds an axis at a value until it is set again.</summary>
        public static void Set(string axis, float value) { InputState.axes[axis] = value; }

        /// <summary>Sets an axis for the next frame only.</summary>
        public static void SetForOneFrame(string axis, float value) { InputState.oneFrameAxes[axis] = value; }
    }

    internal static class InputState
    {
        internal static readonly InputSet Keys = new InputSet();
        internal static readonly InputSet Buttons = new InputSet();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, float> oneFrameAxes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> frameAxes = new Dictionary<string, float>();
        internal static Vector3 mousePosition;
        internal static string typed = "";
        internal static string queuedTyped = "";

        static InputState()
        {
            Player.Resetting += Clear;
        }

        /// <summary>
        /// An axis here is just the value last set, and a one-frame value takes the place of a held
        /// one. There is no smoothing, sensitivity or dead zone as on Unity's Input Manager axes,
        /// and a name never set gives 0 with no check that such an axis is defined.
        /// </summary>
        internal static float Axis(string name)
        {
            float value;
            if (frameAxes.TryGetValue(name, out value) || axes.TryGetValue(name, out value))
            {
                return value;
            }
            return 0f;
        }

        internal static void NextFrame()
        {
            Keys.NextFrame();
            Buttons.NextFrame();
            typed = queuedTyped;
            queuedTyped = "";
            frameAxes.Clear();
            foreach (KeyValuePair<string, float> pair in oneFrameAxes)
            {
                frameAxes[pair.Key] = pair.Value;
            }
            oneFrameAxes.Clear();
        }

        private static void Clear()
        {
            Keys.Clear();
            Buttons.Clear();
            axes.Clear();
            oneFrameAxes.Clear();
            frameAxes.Clear();
            mousePosition = Vector3.zero;
            typed = "";
            queuedTyped = "";
        }
    }
}
