/*
 * Provides screen effects: a coloured fade overlay animated by LinearLerpAlpha, a saturation drop
 * through ColorCorrectionCurves, temporary time-scale changes, a timed glitch object and an
 * animation-driven wipe. Fades set the overlay's tint while keeping or forcing its alpha, then let
 * the lerp component move alpha toward 0 or 1. WipeTransition stores a callback that the wipe
 * animation invokes through an animation event during playback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class ScreenEffects : MonoBehaviour
{
    [SerializeField]
    LinearLerpAlpha fadeScreen;

    [SerializeField]
    GameObject glitchEffect;

    [SerializeField]
    Animation wipeTransition;

    System.Action wipeCallback;

    public void FadeOut(Color c, float speed = 2f)
    {
        SpriteRenderer renderer = this.fadeScreen.GetComponent<SpriteRenderer>();
        // Only the tint changes here. Alpha is kept, so a fade out starts from the current opacity
        // instead of jumping.
        renderer.color = new Color(c.r, c.g, c.b, renderer.color.a);
        fadeScreen.LerpTo(1f, speed);
    }

    /// <param name="forceFromOpaque">Allows the black starting screen to go immediately</param>
    public void FadeIn(Color c, float speed = 2f, bool forceFromOpaque = false)
    {
        SpriteRenderer renderer = this.fadeScreen.GetComponent<SpriteRenderer>();
        // With forceFromOpaque the overlay first becomes fully opaque, so a scene start fades in
        // from solid colour even if the overlay was clear.
        renderer.color = new Color(c.r, c.g, c.b, forceFromOpaque ? 1f : renderer.color.a);
        fadeScreen.LerpTo(0f, speed);
    }

    public void SetFadeScreenAlpha(float alpha)
    {
        SpriteRenderer renderer = fadeScreen.GetComponent<SpriteRenderer>();
        Color c = renderer.color;
        c.a = alpha;
        renderer.color = c;
        // Alpha is set directly and the lerp is also retargeted at the same value with infinite
        // speed, so the lerp does not pull alpha back toward an older target.
        fadeScreen.LerpTo(alpha, float.MaxValue);
    }

    public void BlackAndWhite()
    {
        ColorCorrectionCurves colorCurves = GetComponent<ColorCorrectionCurves>();
        colorCurves.enabled = true;
        colorCurves.saturation = 0f;
    }

    public void TimeStop(float waitTime = 0.05f, float waitBefore = 0f)
    {
        StartCoroutine(DoTimeSlow(waitTime, waitBefore, 0.0001f));
    }

    public void TimeSlow(float timeScale, float length)
    {
        StartCoroutine(DoTimeSlow(length, 0f, timeScale));
    }

    IEnumerator DoTimeSlow(float waitTime, float waitBefore, float timeScale)
    {
        yield return new WaitForSeconds(waitBefore);
        float TIME = timeScale;
        Time.timeScale = TIME;
        // WaitForSeconds counts scaled time, so waiting waitTime × timeScale lasts about waitTime
        // real seconds. For example, TimeSlow(0.5f, 2f) waits 1 scaled second, which is 2 real
        // seconds. TimeStop's defaults give 0.000005 scaled seconds, roughly 0.05 real seconds.
        yield return new WaitForSeconds(waitTime * TIME);
        Time.timeScale = 1f;
    }

    public void GlitchScreen(float seconds)
    {
        // With no glitch object assigned, the call does nothing.
        if (glitchEffect != null)
            StartCoroutine(DoGlitchScreen(seconds));
    }

    IEnumerator DoGlitchScreen(float seconds)
    {
        glitchEffect.SetActive(true);
        yield return new WaitForSeconds(seconds);
        glitchEffect.SetActive(false);
    }

    public void WipeTransition(System.Action callback)
    {
        // A later call replaces the stored callback before the animation event fires.
        wipeCallback = callback;
        wipeTransition.Play();
    }

    // Called via Animation for wipe transition
    void OnTransition()
    {
        // If no callback was stored, the animation event has no effect.
        if (wipeCallback != null)
            wipeCallback();
    }
}
