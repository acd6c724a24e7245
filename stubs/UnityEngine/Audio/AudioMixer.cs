// Stand-in for UnityEngine.Audio.AudioMixer: exposed parameters set and read back by name, its
// snapshots by name, and the snapshot blend last transitioned to.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        /// <summary>The snapshots and weights of the last transition.</summary>
        internal AudioMixerSnapshot[] TargetSnapshots { get; private set; } = new AudioMixerSnapshot[0];
        internal float[] TargetWeights { get; private set; } = new float[0];

        /// <summary>Sets an exposed parameter; answers true, as for an exposed one.</summary>
        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }

        /// <summary>Reads an exposed parameter; false when it was never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return exposed.TryGetValue(name, out value);
        }

        /// <summary>The mixer's snapshot of that name (one object per name).</summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot snapshot;
            if (!snapshots.TryGetValue(name, out snapshot))
            {
                snapshot = new AudioMixerSnapshot(this);
                snapshot.name = name;
                snapshots[name] = snapshot;
            }
            return snapshot;
        }

        /// <summary>Blends to the snapshots with the given weights; the target blend is recorded.</summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            TargetSnapshots = (AudioMixerSnapshot[])snapshots.Clone();
            TargetWeights = (float[])weights.Clone();
        }
    }
}
