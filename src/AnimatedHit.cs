/*
 * Flashes a character with a tint for a short time when it is hit or healed, and can also fire an
 * Animator trigger on a hit. Each flash runs as a coroutine. The coroutine swaps to the overlay
 * material with a color, waits flashLength seconds, then swaps back. Both kinds of flash share the
 * hitAnimating flag, so any Play or PlayHeal call made while a flash is running does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MaterialSwapper))]
public class AnimatedHit : MonoBehaviour {
    [HeaderAttribute("Animation")]
    [SerializeField]
    string triggerName = "hit";

    [HeaderAttribute("Color Change")]
    [SerializeField]
    float flashLength = 0.15f;
    [SerializeField]
    Material hitMaterial;
    [SerializeField]
    Material defaultMaterial;
    [SerializeField]
    Color hitColor;
    [SerializeField]
    Color defaultColor = Color.white;
    [SerializeField]
    List<string> materialIgnore;

    /// <summary>
    /// True from the start of a hit or heal coroutine until its color is restored. Play and
    /// PlayHeal both check it.
    /// </summary>
    bool hitAnimating;

    public void Play(bool triggerAnimation = true)
    {
        if (!hitAnimating && gameObject.activeInHierarchy)
        {
            StartCoroutine(HitAnimation(triggerAnimation));
        }
    }

    IEnumerator HitAnimation(bool triggerAnimation)
    {
        hitAnimating = true;
        if (triggerAnimation)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null && !string.IsNullOrEmpty(triggerName))
            {
                CustomAnimator.SafeSetTrigger(animator, triggerName);
            }
        }

        SetColor(hitColor, true);
        yield return new WaitForSeconds(flashLength);
        SetColor(defaultColor, false);
        hitAnimating = false;
    }

    public void PlayHeal()
    {
        if (!hitAnimating)
        {
            StartCoroutine(HealAnimation());
        }
    }

    IEnumerator HealAnimation()
    {
        hitAnimating = true;

        SetColor(TextColorUtil.GREEN_COLOR, true);
        yield return new WaitForSeconds(flashLength);
        SetColor(defaultColor, false);
        hitAnimating = false;
    }

    /// <summary>
    /// colorOverlay picks hitMaterial, otherwise defaultMaterial. The color and the materialIgnore
    /// list are passed to MaterialSwapper unchanged.
    /// </summary>
    public void SetColor(Color c, bool colorOverlay)
    {
        GetComponent<MaterialSwapper>().SwapMaterial(colorOverlay ? hitMaterial : defaultMaterial, c, materialIgnore);
    }
}
