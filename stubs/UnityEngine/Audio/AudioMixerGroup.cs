// Stand-in for UnityEngine.Audio.AudioMixerGroup: a named mixer channel; a group always belongs to a
// mixer, so a blank placeholder group makes its own mixer when first asked.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        private AudioMixer mixer;

        public AudioMixer audioMixer
        {
            get
            {
                if (ReferenceEquals(mixer, null))
                {
                    mixer = new AudioMixer();
                    mixer.name = name;
                }
                return mixer;
            }
        }
    }
}
