// Stand-in for UnityEngine.Audio.AudioMixerSnapshot: a named mixer state; TransitionTo makes it the
// mixer's whole target blend.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        private AudioMixer mixer;

        /// <summary>A blank placeholder snapshot, on a mixer of its own.</summary>
        public AudioMixerSnapshot() : this(new AudioMixer())
        {
        }

        internal AudioMixerSnapshot(AudioMixer mixer)
        {
            this.mixer = mixer;
        }

        public AudioMixer audioMixer
        {
            get { return mixer; }
        }

        public void TransitionTo(float timeToReach)
        {
            mixer.TransitionToSnapshots(new[] { this }, new[] { 1f }, timeToReach);
        }
    }
}
