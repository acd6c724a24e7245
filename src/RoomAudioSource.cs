using UnityEngine;

/// <summary>
/// A room's own sound: the AudioSource beside it plays at its room volume (the volume it starts
/// with) while the current room is the one it is in, and is silent in other rooms or while Silenced.
/// FadeToVolume eases to another volume until ReturnToRoomVolume eases back. Fades run on unscaled
/// time, so they go on while time is stopped.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class RoomAudioSource : MonoBehaviour
{
    /// <summary>
    /// Volume change per second while fading.
    /// </summary>
    [SerializeField]
    private float fadeSpeed = 0.5f;

    private AudioSource source;
    private float roomVolume;
    private float volume;
    private float targetVolume;

    public bool Silenced { get; set; }

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        roomVolume = source.volume;
        volume = roomVolume;
        targetVolume = roomVolume;
    }

    private void Update()
    {
        volume = Mathf.MoveTowards(volume, targetVolume, fadeSpeed * Time.unscaledDeltaTime);
        bool inCurrentRoom = WorldManager.instance == null || GetComponentInParent<Room>() == WorldManager.instance.currentRoom;
        source.volume = Silenced || !inCurrentRoom ? 0f : volume;
    }

    /// <summary>
    /// Fades in from silence to the room volume.
    /// </summary>
    public void FadeToRoomVolume()
    {
        volume = 0f;
        targetVolume = roomVolume;
    }

    public void FadeToVolume(float volume)
    {
        targetVolume = volume;
    }

    public void ReturnToRoomVolume()
    {
        targetVolume = roomVolume;
    }
}
