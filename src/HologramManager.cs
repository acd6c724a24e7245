/*
 * Alternates between two sets of holograms each time the inherited timer fires. Guidance holograms
 * start visible and glitch holograms start hidden. Each OnTimerReached flips the shared flag and
 * shows exactly one set.
 */
using UnityEngine;
using System.Collections.Generic;

public class HologramManager : TimedBehaviour
{
    [SerializeField]
    private List<GameObject> guidanceHolograms = new List<GameObject>();
    [SerializeField]
    private List<GameObject> glitchHolograms = new List<GameObject>();

    private bool showingGuidanceHolograms = true;

    /// <summary>
    /// Only the glitch holograms are hidden here; the guidance holograms keep their scene state
    /// until the first timer tick.
    /// </summary>
    private void Awake()
    {
        foreach (GameObject glitchHologram in glitchHolograms)
        {
            glitchHologram.SetActive(false);
        }
    }

    protected override void OnTimerReached()
    {
        showingGuidanceHolograms = !showingGuidanceHolograms;
        foreach (GameObject hologram in guidanceHolograms)
            hologram.SetActive(showingGuidanceHolograms);
        foreach (GameObject hologram in glitchHolograms)
            hologram.SetActive(!showingGuidanceHolograms);
    }
}
