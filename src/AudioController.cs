using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using SonicBloom.Koreo;

/// <summary>
/// Plays the game's sound effects and its music loop by name. It lives for the whole game; the
/// first use makes it when no scene holds one. Clips come from Resources, each played at the
/// volume the AudioVolumeSetter gives its name. Music fades run on unscaled time so a pause does
/// not hold them.
/// </summary>
public class AudioController : MonoBehaviour
{
    private const string SOUNDS_PATH = "Audio/Sounds/";
    private const string LOOPS_PATH = "Audio/Loops/";
    private const string MIXERS_PATH = "Audio/Mixers/";
    private const string VOLUMES_PATH = "Audio/AudioVolumeSetter";
    /// <summary>
    /// Volume per second of a fade that is only switched on, as in SetLoopVolume(v, true).
    /// </summary>
    private const float DEFAULT_FADE_SPEED = 1f;
    /// <summary>
    /// At this cutoff the low-pass filter lets every frequency through.
    /// </summary>
    private const float MAX_CUTOFF = 22000f;
    private const float MIN_RANDOM_PITCH = 0.9f;
    private const float MAX_RANDOM_PITCH = 1.1f;

    private static AudioController instance;

    [SerializeField]
    private AudioVolumeSetter volumeData;

    private readonly Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();
    private readonly Dictionary<string, AudioClip> loops = new Dictionary<string, AudioClip>();
    private readonly Dictionary<string, float> soundVolumes = new Dictionary<string, float>();
    private readonly Dictionary<string, float> loopVolumes = new Dictionary<string, float>();
    /// <summary>
    /// Unscaled time of the last play of each rate-limited sound, by id plus key.
    /// </summary>
    private readonly Dictionary<string, float> lastPlayTimes = new Dictionary<string, float>();
    /// <summary>
    /// The variant last picked for each random sound group.
    /// </summary>
    private readonly Dictionary<string, string> lastRandomSounds = new Dictionary<string, string>();
    private readonly List<AudioSource> sfxSources = new List<AudioSource>();
    private AudioMixerGroup sfxMixerGroup;

    /// <summary>
    /// The music loop. It is the first AudioSource on this object, so GetComponent finds it.
    /// </summary>
    private AudioSource loopSource;
    /// <summary>
    /// Plays the old loop while it fades out under a crossfade.
    /// </summary>
    private AudioSource crossFadeSource;
    private AudioLowPassFilter loopFilter;

    private string loopName = string.Empty;
    private string crossFadeName = string.Empty;
    private float loopLevel = 1f;
    private float loopTarget = 1f;
    private float loopFadeSpeed = float.MaxValue;
    private bool stopAfterFade;
    private bool loopPaused;
    /// <summary>
    /// Seconds left before a crossfaded loop starts.
    /// </summary>
    private float loopStartDelay;
    private float crossFadeLevel;
    private float crossFadeSpeed;

    private bool skipping;
    private float skipInterval;
    private float skipTimer;
    private float skipPoint;

    /// <summary>
    /// The one controller, made with its own GameObject on first use if none exists.
    /// </summary>
    public static AudioController Instance
    {
        get
        {
            if (instance == null)
            {
                new GameObject("AudioController").AddComponent<AudioController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// The name of the current music loop, or empty if none was set.
    /// </summary>
    public string LoopName
    {
        get { return loopName; }
    }

    /// <summary>
    /// The loop's volume level from 0 to 1, before its clip's own volume.
    /// </summary>
    public float LoopVolume
    {
        get { return loopLevel; }
    }

    /// <summary>
    /// True while the loop's volume or a crossfade is still moving.
    /// </summary>
    public bool Fading
    {
        get { return loopLevel != loopTarget || crossFadeSource.isPlaying; }
    }

    /// <summary>
    /// How far through its clip the loop is, from 0 to 1.
    /// </summary>
    public float LoopTimeNormalized
    {
        get
        {
            float length = ClipLength(loopSource.clip);
            return length > 0f ? loopSource.time / length : 0f;
        }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        loopSource = gameObject.AddComponent<AudioSource>();
        loopSource.loop = true;
        crossFadeSource = gameObject.AddComponent<AudioSource>();
        crossFadeSource.loop = true;
        loopFilter = gameObject.AddComponent<AudioLowPassFilter>();
        loopFilter.cutoffFrequency = MAX_CUTOFF;

        if (volumeData == null)
        {
            volumeData = Resources.Load<AudioVolumeSetter>(VOLUMES_PATH);
        }
        foreach (AudioVolumeEntry entry in volumeData.soundVolumes)
        {
            soundVolumes[entry.fileName] = entry.volume;
        }
        foreach (AudioVolumeEntry entry in volumeData.loopVolumes)
        {
            loopVolumes[entry.fileName] = entry.volume;
        }
    }

    private void Update()
    {
        float step = Time.unscaledDeltaTime;

        // The loop's music time drives the events of its Koreography, if one is loaded.
        Koreography koreography = Koreographer.Instance.GetKoreography(loopName);
        if (koreography != null && loopSource.isPlaying)
        {
            Koreographer.Instance.SetMusicTime(koreography, koreography.GetSampleTimeFromSeconds(loopSource.time));
        }

        if (loopStartDelay > 0f)
        {
            loopStartDelay -= step;
            if (loopStartDelay <= 0f)
            {
                loopSource.Play();
            }
        }

        if (loopLevel != loopTarget)
        {
            loopLevel = Mathf.MoveTowards(loopLevel, loopTarget, loopFadeSpeed * step);
            StopIfFadedOut();
        }

        if (crossFadeSource.isPlaying)
        {
            crossFadeLevel = Mathf.MoveTowards(crossFadeLevel, 0f, crossFadeSpeed * step);
            if (crossFadeLevel <= 0f)
            {
                crossFadeSource.Stop();
            }
        }

        // Skipping plays the same short stretch over and over, like a stuck record.
        if (skipping && loopSource.isPlaying)
        {
            skipTimer += step;
            if (skipTimer >= skipInterval)
            {
                skipTimer = 0f;
                loopSource.time = skipPoint;
            }
        }

        ApplyLoopVolumes();
    }

    #region Sound effects

    /// <summary>
    /// Plays a sound once; null if the id is empty.
    /// </summary>
    public AudioSource PlaySound(string id)
    {
        return Play(id, 1f, 1f);
    }

    public AudioSource PlaySoundWithPitch(string id, float pitch, float volume = 1f)
    {
        return Play(id, pitch, volume);
    }

    /// <summary>
    /// Plays the sound unless the same id and key played less than minInterval seconds ago, in
    /// which case nothing plays and null is returned. The key keeps separate limits for one id.
    /// </summary>
    public AudioSource PlaySoundAtLimitedFrequency(string id, float minInterval, float pitch = 1f, float volume = 1f, string key = "")
    {
        string limitKey = id + key;
        float lastTime;
        if (lastPlayTimes.TryGetValue(limitKey, out lastTime) && Time.unscaledTime - lastTime < minInterval)
        {
            return null;
        }
        lastPlayTimes[limitKey] = Time.unscaledTime;
        return Play(id, pitch, volume);
    }

    /// <summary>
    /// Plays the sound through a low-pass filter at the given cutoff.
    /// </summary>
    public AudioSource PlaySoundMuffled(string id, float cutoff)
    {
        AudioSource source = Play(id, 1f, 1f);
        if (source != null)
        {
            source.gameObject.AddComponent<AudioLowPassFilter>().cutoffFrequency = cutoff;
        }
        return source;
    }

    /// <summary>
    /// Plays the sound after a delay in scaled seconds.
    /// </summary>
    public void PlaySoundDelayed(string id, float delay, float pitch = 1f, float volume = 1f)
    {
        StartCoroutine(DoPlaySoundDelayed(id, delay, pitch, volume));
    }

    /// <summary>
    /// Plays one of the numbered variants of a sound ("Squeak 1", "Squeak 2"...) at random, or the
    /// id itself when it has none. Random pitch varies it a little; avoiding repeats never picks
    /// the variant played last time.
    /// </summary>
    public AudioSource PlayRandomSound(string id, bool randomPitch = true, bool avoidRepeat = true)
    {
        List<string> variants = new List<string>();
        foreach (string name in soundVolumes.Keys)
        {
            if (IsVariant(name, id))
            {
                variants.Add(name);
            }
        }
        foreach (string name in sounds.Keys)
        {
            if (IsVariant(name, id) && !variants.Contains(name))
            {
                variants.Add(name);
            }
        }
        variants.Sort(string.CompareOrdinal);

        string chosen = id;
        if (variants.Count > 0)
        {
            string last;
            if (avoidRepeat && variants.Count > 1 && lastRandomSounds.TryGetValue(id, out last))
            {
                variants.Remove(last);
            }
            chosen = variants[Random.Range(0, variants.Count)];
        }
        lastRandomSounds[id] = chosen;

        float pitch = randomPitch ? Random.Range(MIN_RANDOM_PITCH, MAX_RANDOM_PITCH) : 1f;
        return Play(chosen, pitch, 1f);
    }

    /// <summary>
    /// The sound effect clip of that id, loaded if it is not yet.
    /// </summary>
    public AudioClip GetSFX(string id)
    {
        return LoadClip(sounds, SOUNDS_PATH, id);
    }

    #endregion

    #region Music loop

    /// <summary>
    /// The music clip of that id, loaded if it is not yet.
    /// </summary>
    public AudioClip GetLoop(string id)
    {
        return LoadClip(loops, LOOPS_PATH, id);
    }

    /// <summary>
    /// Starts the loop from its beginning at full volume; a loop already playing or paused under
    /// that id is left as it is.
    /// </summary>
    public void SetLoop(string id)
    {
        if (IsLoopPlaying(id))
        {
            return;
        }
        crossFadeSource.Stop();
        StartLoop(id);
        loopLevel = 1f;
        loopTarget = 1f;
        loopSource.Play();
        ApplyLoopVolumes();
    }

    public void StopLoop()
    {
        loopSource.Stop();
        crossFadeSource.Stop();
        loopPaused = false;
        loopStartDelay = 0f;
        stopAfterFade = false;
        loopLevel = loopTarget;
    }

    public void PauseLoop()
    {
        if (loopSource.isPlaying)
        {
            loopPaused = true;
        }
        loopSource.Pause();
        crossFadeSource.Pause();
    }

    /// <summary>
    /// Resumes a paused loop, fading it back in at the given speed (volume per second);
    /// float.MaxValue resumes at once.
    /// </summary>
    public void ResumeLoop(float fadeSpeed = float.MaxValue)
    {
        if (!loopPaused)
        {
            return;
        }
        loopPaused = false;
        loopSource.UnPause();
        crossFadeSource.UnPause();
        if (fadeSpeed < float.MaxValue)
        {
            loopLevel = 0f;
        }
        FadeLoopTo(loopTarget, fadeSpeed);
    }

    /// <summary>
    /// Plays the loop again from its beginning.
    /// </summary>
    public void RestartLoop()
    {
        loopPaused = false;
        loopSource.Stop();
        loopSource.Play();
    }

    public void SetLooping(bool looping)
    {
        loopSource.loop = looping;
    }

    /// <summary>
    /// Plays the loop from silence up to the volume at the given speed (volume per second).
    /// </summary>
    public void FadeInLoop(float speed = 1f, float volume = 1f)
    {
        stopAfterFade = false;
        loopLevel = 0f;
        if (!loopSource.isPlaying)
        {
            loopPaused = false;
            loopSource.Play();
        }
        FadeLoopTo(volume, speed);
    }

    /// <summary>
    /// Fades the loop to silence at the given speed (volume per second), then stops it.
    /// </summary>
    public void FadeOutLoop(float speed)
    {
        stopAfterFade = true;
        FadeLoopTo(0f, speed);
    }

    /// <summary>
    /// Moves the loop's volume to the level at the given speed (volume per second); by default
    /// at once.
    /// </summary>
    public void SetLoopVolume(float volume, float fadeSpeed = float.MaxValue)
    {
        stopAfterFade = false;
        FadeLoopTo(volume, fadeSpeed);
    }

    /// <summary>
    /// Moves the loop's volume to the level, fading at the default speed or at once.
    /// </summary>
    public void SetLoopVolume(float volume, bool fade)
    {
        SetLoopVolume(volume, fade ? DEFAULT_FADE_SPEED : float.MaxValue);
    }

    /// <summary>
    /// Fades the current loop out at fadeOutSpeed while the new one, after the delay in seconds,
    /// fades in from silence to the volume at fadeInSpeed.
    /// </summary>
    public void CrossFadeLoop(string id, float volume, float fadeOutSpeed, float fadeInSpeed, float delay)
    {
        if (loopSource.isPlaying || loopPaused)
        {
            crossFadeSource.Stop();
            crossFadeSource.clip = loopSource.clip;
            crossFadeSource.time = loopSource.time;
            crossFadeSource.loop = loopSource.loop;
            crossFadeSource.outputAudioMixerGroup = loopSource.outputAudioMixerGroup;
            crossFadeSource.Play();
            crossFadeName = loopName;
            crossFadeLevel = loopLevel;
            crossFadeSpeed = fadeOutSpeed;
        }
        StartLoop(id);
        loopLevel = 0f;
        loopStartDelay = delay;
        if (delay <= 0f)
        {
            loopSource.Play();
        }
        FadeLoopTo(volume, fadeInSpeed);
    }

    /// <summary>
    /// Crossfades to the loop unless it is already the one playing.
    /// </summary>
    public void CrossFadeLoopIfNotPlaying(string id, float fadeOutSpeed = 1f, float fadeInSpeed = 1f, float volume = 1f)
    {
        if (!IsLoopPlaying(id))
        {
            CrossFadeLoop(id, volume, fadeOutSpeed, fadeInSpeed, 0f);
        }
    }

    /// <summary>
    /// Stops the current loop and fades the new one in at the speed, unless it is already the
    /// one playing.
    /// </summary>
    public void FadeLoopIfNotPlaying(string id, float speed)
    {
        if (IsLoopPlaying(id))
        {
            return;
        }
        StopLoop();
        SetLoop(id);
        FadeInLoop(speed, 1f);
    }

    /// <summary>
    /// Ends a crossfade at once: the old loop stops and the new one is at its volume.
    /// </summary>
    public void StopCrossFade()
    {
        crossFadeSource.Stop();
        crossFadeLevel = 0f;
        loopLevel = loopTarget;
        if (loopStartDelay > 0f)
        {
            loopStartDelay = 0f;
            loopSource.Play();
        }
        ApplyLoopVolumes();
    }

    /// <summary>
    /// Applies a low-pass filter to the loop; float.MaxValue turns it off.
    /// </summary>
    public void SetLoopCutoff(float cutoff)
    {
        loopFilter.cutoffFrequency = Mathf.Min(cutoff, MAX_CUTOFF);
    }

    public void SetLoopTimeNormalized(float normalizedTime)
    {
        loopSource.time = normalizedTime * ClipLength(loopSource.clip);
    }

    /// <summary>
    /// Makes the loop stutter: every interval (unscaled seconds) it jumps back to where
    /// skipping started.
    /// </summary>
    public void StartLoopSkipping(float interval)
    {
        skipping = true;
        skipInterval = interval;
        skipTimer = 0f;
        skipPoint = loopSource.time;
    }

    public void StopLoopSkipping()
    {
        skipping = false;
    }

    /// <summary>
    /// Lowers another AudioSource's volume at the speed (volume per second), then stops it.
    /// </summary>
    public IEnumerator FadeOutExternalSource(AudioSource source, float speed)
    {
        while (source != null && source.volume > 0f)
        {
            source.volume = Mathf.MoveTowards(source.volume, 0f, speed * Time.unscaledDeltaTime);
            yield return null;
        }
        if (source != null)
        {
            source.Stop();
        }
    }

    #endregion

    #region Mixing

    /// <summary>
    /// The group of that name in the named mixer asset.
    /// </summary>
    public AudioMixerGroup GetMixerGroup(string mixer, string group)
    {
        return Resources.Load<AudioMixerGroup>(MIXERS_PATH + mixer + "/" + group);
    }

    /// <summary>
    /// Sends the music loop through the mixer group.
    /// </summary>
    public void SetLoopMixing(string mixer, string group)
    {
        loopSource.outputAudioMixerGroup = GetMixerGroup(mixer, group);
    }

    /// <summary>
    /// Sends the sound effects played from now on through the mixer group.
    /// </summary>
    public void SetSFXMixing(string mixer, string group)
    {
        sfxMixerGroup = GetMixerGroup(mixer, group);
    }

    public void ClearLoopMixing()
    {
        loopSource.outputAudioMixerGroup = null;
    }

    public void ClearSFXMixing()
    {
        sfxMixerGroup = null;
    }

    /// <summary>
    /// Moves an exposed mixer parameter to the value over the time in unscaled seconds.
    /// </summary>
    public IEnumerator FadeMixerParameter(string mixer, string group, string parameter, float value, float time)
    {
        AudioMixer audioMixer = GetMixerGroup(mixer, group).audioMixer;
        float start;
        if (!audioMixer.GetFloat(parameter, out start))
        {
            start = 0f;
        }
        float elapsed = 0f;
        while (elapsed < time)
        {
            elapsed += Time.unscaledDeltaTime;
            audioMixer.SetFloat(parameter, Mathf.Lerp(start, value, elapsed / time));
            yield return null;
        }
        audioMixer.SetFloat(parameter, value);
    }

    #endregion

    #region Loading and music events

    /// <summary>
    /// Loads the named sound and loop clips, one a frame, sending the receiver the message with
    /// the share loaded so far (0 to 1) after each; it reaches 1 with the last clip, or at once
    /// when there are none.
    /// </summary>
    public IEnumerator LoadSoundAsync(GameObject receiver, string message, List<string> soundIds, List<string> loopIds)
    {
        int total = soundIds.Count + loopIds.Count;
        if (total == 0)
        {
            receiver.SendMessage(message, 1f);
            yield break;
        }
        int loaded = 0;
        foreach (string id in soundIds)
        {
            GetSFX(id);
            loaded++;
            receiver.SendMessage(message, (float)loaded / total);
            yield return null;
        }
        foreach (string id in loopIds)
        {
            GetLoop(id);
            loaded++;
            receiver.SendMessage(message, (float)loaded / total);
            yield return null;
        }
    }

    /// <summary>
    /// Sends the callback the music events of the current loop's track.
    /// </summary>
    public void SubscribeToMusicEvent(KoreographyEventCallback callback)
    {
        Koreographer.Instance.RegisterForEvents(loopName, callback);
    }

    /// <summary>
    /// Stops sending the callback the music events of the named loop's track.
    /// </summary>
    public void UnSubscribeToMusicEvent(string loopId, KoreographyEventCallback callback)
    {
        Koreographer.Instance.UnregisterForEvents(loopId, callback);
    }

    #endregion

    private AudioClip LoadClip(Dictionary<string, AudioClip> clips, string folder, string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        AudioClip clip;
        if (!clips.TryGetValue(id, out clip))
        {
            clip = Resources.Load<AudioClip>(folder + id);
            clips[id] = clip;
        }
        return clip;
    }

    private static float GetVolume(Dictionary<string, float> volumes, string id)
    {
        float volume;
        return volumes.TryGetValue(id, out volume) ? volume : 1f;
    }

    private static float ClipLength(AudioClip clip)
    {
        return clip != null ? clip.length : 0f;
    }

    /// <summary>
    /// True for "prefix N", a numbered variant of the prefix.
    /// </summary>
    private static bool IsVariant(string name, string prefix)
    {
        int number;
        return name.Length > prefix.Length + 1
            && name.StartsWith(prefix + " ", System.StringComparison.Ordinal)
            && int.TryParse(name.Substring(prefix.Length + 1), out number);
    }

    private AudioSource Play(string id, float pitch, float volume)
    {
        AudioClip clip = GetSFX(id);
        if (clip == null)
        {
            return null;
        }
        AudioSource source = GetFreeSource();
        source.clip = clip;
        source.pitch = pitch;
        source.volume = volume * GetVolume(soundVolumes, id);
        source.Play();
        return source;
    }

    private IEnumerator DoPlaySoundDelayed(string id, float delay, float pitch, float volume)
    {
        yield return new WaitForSeconds(delay);
        Play(id, pitch, volume);
    }

    /// <summary>
    /// A pooled sound object that is not playing, reset to plain settings, or a new one. Each
    /// sound has its own child object so callers may move, keep or destroy it.
    /// </summary>
    private AudioSource GetFreeSource()
    {
        sfxSources.RemoveAll(source => source == null);
        AudioSource free = null;
        foreach (AudioSource source in sfxSources)
        {
            if (!source.isPlaying)
            {
                free = source;
                break;
            }
        }
        if (free == null)
        {
            GameObject soundObject = new GameObject("Sound");
            soundObject.transform.SetParent(transform, false);
            free = soundObject.AddComponent<AudioSource>();
            sfxSources.Add(free);
        }

        free.Stop();
        free.transform.localPosition = Vector3.zero;
        free.loop = false;
        free.panStereo = 0f;
        free.spatialBlend = 0f;
        free.reverbZoneMix = 1f;
        free.rolloffMode = AudioRolloffMode.Logarithmic;
        free.minDistance = 1f;
        free.maxDistance = 500f;
        free.outputAudioMixerGroup = sfxMixerGroup;
        foreach (AudioLowPassFilter filter in free.GetComponents<AudioLowPassFilter>())
        {
            DestroyImmediate(filter);
        }
        return free;
    }

    private bool IsLoopPlaying(string id)
    {
        return loopName == id && (loopSource.isPlaying || loopPaused || loopStartDelay > 0f);
    }

    /// <summary>
    /// Puts the loop's clip on the loop source, stopped at its start.
    /// </summary>
    private void StartLoop(string id)
    {
        loopSource.Stop();
        loopName = id;
        loopSource.clip = GetLoop(id);
        loopSource.loop = true;
        loopPaused = false;
        loopStartDelay = 0f;
        stopAfterFade = false;
    }

    private void FadeLoopTo(float volume, float speed)
    {
        loopTarget = volume;
        loopFadeSpeed = speed;
        if (speed >= float.MaxValue)
        {
            loopLevel = volume;
        }
        StopIfFadedOut();
        ApplyLoopVolumes();
    }

    private void StopIfFadedOut()
    {
        if (stopAfterFade && loopLevel == loopTarget)
        {
            stopAfterFade = false;
            loopSource.Stop();
            loopPaused = false;
        }
    }

    private void ApplyLoopVolumes()
    {
        loopSource.volume = loopLevel * GetVolume(loopVolumes, loopName);
        crossFadeSource.volume = crossFadeLevel * GetVolume(loopVolumes, crossFadeName);
    }
}
