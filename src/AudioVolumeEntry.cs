using System;

/// <summary>
/// One audio file by name with the volume it plays at.
/// </summary>
[Serializable]
public class AudioVolumeEntry
{
    public string fileName;
    public float volume = 1f;
}
