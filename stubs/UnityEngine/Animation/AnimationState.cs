// Stand-in for UnityEngine.AnimationState: one clip's playback in a legacy Animation: time,
// normalizedTime, speed, weight, wrap mode and whether it plays.
namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }

        /// <summary>True while the state plays.</summary>
        public bool enabled { get; set; }

        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        /// <summary>The time as a fraction of the length.</summary>
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal void StopAndRewind()
        {
            enabled = false;
            time = 0f;
        }

        /// <summary>Moves the state on by dt seconds (times speed), ending it as its wrap mode says.</summary>
        internal void Advance(float dt, WrapMode mode)
        {
            time += dt * speed;
            bool pastEnd = speed >= 0f ? time >= length : time <= 0f;
            if (!pastEnd)
            {
                return;
            }
            if ((mode == WrapMode.Loop || mode == WrapMode.PingPong) && length > 0f)
            {
                time = Mathf.Repeat(time, length);
            }
            else if (mode == WrapMode.ClampForever)
            {
                time = Mathf.Clamp(time, 0f, length);
            }
            else
            {
                StopAndRewind();
            }
        }

        internal AnimationState Copy()
        {
            AnimationState copy = new AnimationState(clip, name);
            copy.enabled = enabled;
            copy.time = time;
            copy.speed = speed;
            copy.weight = weight;
            copy.wrapMode = wrapMode;
            return copy;
        }
    }
}
