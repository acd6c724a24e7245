// Stand-in for UnityEngine.Animation (legacy): a state per clip name, made on first use (a blank
// clip lasts 1 s). Playing states move on with scaled time times their speed; a Once state stops
// and rewinds at its end, a looping one wraps, a ClampForever one holds its last frame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour, IEnumerable, IClockDriven
    {
        private List<AnimationState> states = new List<AnimationState>();

        public Animation()
        {
            ComponentClock.Add(this);
        }

        /// <summary>The default clip, played by Play().</summary>
        public AnimationClip clip { get; set; }

        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        /// <summary>True while any state plays.</summary>
        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in states)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The state of that name; one is made, on a blank clip, the first time a name is used.</summary>
        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState state in states)
                {
                    if (state.name == name)
                    {
                        return state;
                    }
                }
                AnimationClip blank = new AnimationClip();
                blank.name = name;
                return AddState(blank, name);
            }
        }

        private AnimationState AddState(AnimationClip clip, string name)
        {
            AnimationState state = new AnimationState(clip, name);
            states.Add(state);
            return state;
        }

        /// <summary>The wrap mode a state ends by, after its own, the clip's and this component's.</summary>
        internal WrapMode EffectiveWrapMode(AnimationState state)
        {
            if (state.wrapMode != WrapMode.Default)
            {
                return state.wrapMode;
            }
            if (state.clip != null && state.clip.wrapMode != WrapMode.Default)
            {
                return state.clip.wrapMode;
            }
            return wrapMode;
        }

        /// <summary>Plays the default clip; false when there is none.</summary>
        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            AnimationState state = null;
            foreach (AnimationState s in states)
            {
                if (s.name == clip.name)
                {
                    state = s;
                }
            }
            return PlayState(state ?? AddState(clip, clip.name));
        }

        /// <summary>Plays the named clip and stops the others; a state already playing is not rewound.</summary>
        public bool Play(string animation)
        {
            return PlayState(this[animation]);
        }

        private bool PlayState(AnimationState played)
        {
            foreach (AnimationState state in states)
            {
                if (state != played && state.enabled)
                {
                    state.StopAndRewind();
                }
            }
            played.enabled = true;
            played.weight = 1f;
            return true;
        }

        public bool IsPlaying(string name)
        {
            foreach (AnimationState state in states)
            {
                if (state.name == name)
                {
                    return state.enabled;
                }
            }
            return false;
        }

        /// <summary>Stops every state and rewinds it.</summary>
        public void Stop()
        {
            foreach (AnimationState state in states)
            {
                state.StopAndRewind();
            }
        }

        public void Stop(string name)
        {
            foreach (AnimationState state in states)
            {
                if (state.name == name)
                {
                    state.StopAndRewind();
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(states).GetEnumerator();
        }

        void IClockDriven.Advance()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            foreach (AnimationState state in states.ToArray())
            {
                if (state.enabled)
                {
                    state.Advance(Time.deltaTime, EffectiveWrapMode(state));
                }
            }
        }
    }
}
