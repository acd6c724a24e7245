using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Layered music that the game moves along as play goes on. Each channel plays one of its loops
/// at a time; changing the loop crossfades to the new one at the same point in the bar, so the
/// beat carries on. Channel 0 is the main one: it is stepped through by PlayNextLoop and its
/// repeats are timed. Kept across scene loads until destroyed; the last one made is the instance.
/// </summary>
public class InputControlledAudio : MonoBehaviour
{
    /// <summary>
    /// The highest low-pass cutoff; at it the filter lets everything through.
    /// </summary>
    private const float MAX_CUTOFF = 22000f;

    /// <summary>
    /// The loops of one channel, and the two sources it crossfades between.
    /// </summary>
    [System.Serializable]
    private class LoopChannel
    {
        public List<AudioClip> loops = new List<AudioClip>();

        [System.NonSerialized]
        public AudioSource current;
        [System.NonSerialized]
        public AudioSource previous;
        /// <summary>
        /// The loop PlayNextLoop plays next; one past the loop playing.
        /// </summary>
        [System.NonSerialized]
        public int nextLoop;
        [System.NonSerialized]
        public float fadeTime;
        [System.NonSerialized]
        public float fadeElapsed;
        [System.NonSerialized]
        public float previousStartVolume;
    }

    public static InputControlledAudio instance;

    [SerializeField]
    private List<LoopChannel> channels = new List<LoopChannel>();
    /// <summary>
    /// Played in order by PlayNextOneShot.
    /// </summary>
    [SerializeField]
    private List<AudioClip> oneShots = new List<AudioClip>();
    [SerializeField]
    private AudioMixer mixer;

    /// <summary>
    /// Raised each time the main loop passes its half-way point or its end.
    /// </summary>
    public event System.Action HalfLoopRepeat;

    private AudioLowPassFilter filter;
    private AudioSource oneShotSource;
    private int nextOneShot;
    private bool loopsPaused;
    private float lastMainTime;

    public AudioMixer Mixer
    {
        get { return mixer; }
    }

    /// <summary>
    /// Seconds until the main loop reaches its end and repeats.
    /// </summary>
    public float TimeUntilRepeat
    {
        get
        {
            AudioSource main = MainChannel.current;
            return ClipLength(main.clip) - main.time;
        }
    }

    /// <summary>
    /// Seconds until the main loop next reaches its half-way point or its end.
    /// </summary>
    public float HalfTimeUntilRepeat
    {
        get
        {
            AudioSource main = MainChannel.current;
            float half = ClipLength(main.clip) * 0.5f;
            return half > 0f ? half - main.time % half : 0f;
        }
    }

    /// <summary>
    /// HalfTimeUntilRepeat as a share of half the loop: 1 just after a half repeat, near 0
    /// just before the next.
    /// </summary>
    public float TimeUntilHalfLoopRepeatNormalized
    {
        get
        {
            float half = ClipLength(MainChannel.current.clip) * 0.5f;
            return half > 0f ? HalfTimeUntilRepeat / half : 0f;
        }
    }

    private LoopChannel MainChannel
    {
        get { return GetChannel(0); }
    }

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        filter = gameObject.AddComponent<AudioLowPassFilter>();
        filter.cutoffFrequency = MAX_CUTOFF;
        oneShotSource = gameObject.AddComponent<AudioSource>();
        foreach (LoopChannel channel in channels)
        {
            AddSources(channel);
        }
    }

    private void Update()
    {
        if (!loopsPaused)
        {
            foreach (LoopChannel channel in channels)
            {
                UpdateFade(channel);
            }
        }

        AudioSource main = MainChannel.current;
        float half = ClipLength(main.clip) * 0.5f;
        if (half > 0f && main.isPlaying)
        {
            float time = main.time;
            // Wrapping back to the start passes the end; rising past the middle passes the half.
            if (time < lastMainTime || (lastMainTime < half && time >= half))
            {
                if (HalfLoopRepeat != null)
                {
                    HalfLoopRepeat();
                }
            }
        }
        lastMainTime = main.time;
    }

    /// <summary>
    /// Plays the loop of that index on the channel, crossfading over fadeTime unscaled seconds.
    /// </summary>
    public void PlayLoop(int channel, int loop, float fadeTime)
    {
        ChangeLoop(GetChannel(channel), loop, fadeTime);
    }

    /// <summary>
    /// Moves the main channel on to its next loop (staying on the last one at the end),
    /// crossfading over fadeTime unscaled seconds.
    /// </summary>
    public void PlayNextLoop(float fadeTime = 0f)
    {
        LoopChannel main = MainChannel;
        int next = main.nextLoop;
        if (main.loops.Count > 0)
        {
            next = Mathf.Min(next, main.loops.Count - 1);
        }
        ChangeLoop(main, next, fadeTime);
    }

    /// <summary>
    /// Plays the next one-shot of the list, if any are left.
    /// </summary>
    public void PlayNextOneShot()
    {
        if (nextOneShot < oneShots.Count)
        {
            oneShotSource.Stop();
            oneShotSource.clip = oneShots[nextOneShot];
            oneShotSource.Play();
        }
        nextOneShot++;
    }

    /// <summary>
    /// Puts the main channel on that loop, at the point secondsFromEnd before its end.
    /// </summary>
    public void SetLoopTimeFromEnd(int loop, float secondsFromEnd)
    {
        LoopChannel main = MainChannel;
        if (main.nextLoop - 1 != loop)
        {
            ChangeLoop(main, loop, 0f);
        }
        main.current.time = ClipLength(main.current.clip) - secondsFromEnd;
        lastMainTime = main.current.time;
    }

    public void SetLoopPaused(bool paused)
    {
        loopsPaused = paused;
        foreach (LoopChannel channel in channels)
        {
            if (paused)
            {
                channel.current.Pause();
                channel.previous.Pause();
            }
            else
            {
                channel.current.UnPause();
                channel.previous.UnPause();
            }
        }
    }

    /// <summary>
    /// Stops every channel, and the one-shots, back to their starts.
    /// </summary>
    public void StopAll()
    {
        foreach (LoopChannel channel in channels)
        {
            channel.current.Stop();
            channel.previous.Stop();
        }
        oneShotSource.Stop();
    }

    /// <summary>
    /// Unpauses, and plays each channel's loop again where it was stopped or paused.
    /// </summary>
    public void PlayAll()
    {
        loopsPaused = false;
        foreach (LoopChannel channel in channels)
        {
            if (!channel.current.isPlaying)
            {
                channel.current.Play();
            }
        }
    }

    /// <summary>
    /// Applies a low-pass filter to the music; float.MaxValue turns it off.
    /// </summary>
    public void SetCutoff(float cutoff)
    {
        filter.cutoffFrequency = Mathf.Min(cutoff, MAX_CUTOFF);
    }

    private LoopChannel GetChannel(int index)
    {
        while (channels.Count <= index)
        {
            LoopChannel added = new LoopChannel();
            AddSources(added);
            channels.Add(added);
        }
        return channels[index];
    }

    private void AddSources(LoopChannel channel)
    {
        channel.current = gameObject.AddComponent<AudioSource>();
        channel.previous = gameObject.AddComponent<AudioSource>();
        channel.current.loop = true;
        channel.previous.loop = true;
    }

    /// <summary>
    /// Swaps the channel's sources so the old loop fades out on one while the new one, started at
    /// the old one's point in the bar, fades in on the other. A loop the list lacks plays nothing.
    /// </summary>
    private void ChangeLoop(LoopChannel channel, int loop, float fadeTime)
    {
        AudioSource old = channel.current;
        float time = old.time;

        channel.current = channel.previous;
        channel.previous = old;
        channel.nextLoop = loop + 1;

        AudioClip clip = loop >= 0 && loop < channel.loops.Count ? channel.loops[loop] : null;
        float length = ClipLength(clip);
        channel.current.Stop();
        channel.current.clip = clip;
        channel.current.time = length > 0f ? time % length : 0f;
        channel.current.Play();
        if (loopsPaused)
        {
            channel.current.Pause();
        }

        channel.fadeTime = fadeTime;
        channel.fadeElapsed = 0f;
        channel.previousStartVolume = old.volume;
        if (fadeTime > 0f)
        {
            channel.current.volume = 0f;
        }
        else
        {
            channel.current.volume = 1f;
            old.Stop();
        }

        if (channel == MainChannel)
        {
            lastMainTime = channel.current.time;
        }
    }

    private void UpdateFade(LoopChannel channel)
    {
        if (channel.fadeTime <= 0f || channel.fadeElapsed >= channel.fadeTime)
        {
            return;
        }
        channel.fadeElapsed += Time.unscaledDeltaTime;
        float t = Mathf.Clamp01(channel.fadeElapsed / channel.fadeTime);
        channel.current.volume = t;
        channel.previous.volume = channel.previousStartVolume * (1f - t);
        if (t >= 1f)
        {
            channel.previous.Stop();
        }
    }

    private static float ClipLength(AudioClip clip)
    {
        return clip != null ? clip.length : 0f;
    }
}
