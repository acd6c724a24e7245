using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The list of sound effects and music loops the game preloads, each with its volume.
/// </summary>
public class AudioVolumeSetter : ScriptableObject
{
    public List<AudioVolumeEntry> soundVolumes = new List<AudioVolumeEntry>();
    public List<AudioVolumeEntry> loopVolumes = new List<AudioVolumeEntry>();
}
