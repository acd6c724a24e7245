using UnityEngine;

/// <summary>
/// Methods for animation events on the object's Animator; sounds stay silent while muted.
/// </summary>
public class AnimMethods : MonoBehaviour
{
    public bool AudioMuted { get; set; }

    public void PlaySound(string id)
    {
        if (!AudioMuted)
        {
            AudioController.Instance.PlaySound(id);
        }
    }
}
