using UnityEngine;

/// <summary>
/// Eases the AudioSource volume toward Volume each frame and snaps when close. It starts at rest
/// at the volume it has.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class LerpVolume : MonoBehaviour
{
    private const float SNAP_DISTANCE = 0.001f;

    [SerializeField]
    private float speed = 2f;

    private float intendedVolume;

    public float Volume
    {
        set { intendedVolume = value; }
    }

    private void Awake()
    {
        intendedVolume = GetComponent<AudioSource>().volume;
    }

    private void Update()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source.volume == intendedVolume)
        {
            return;
        }

        source.volume = Mathf.Abs(intendedVolume - source.volume) < SNAP_DISTANCE ? intendedVolume : Mathf.Lerp(source.volume, intendedVolume, speed * Time.deltaTime);
    }
}
