/*
 * Switches a portal between powered and unpowered visuals and sound, following a CabinPoweredNode.
 * Until SecretStatueFound is set, Update reacts to each change in the node's power. ShutDown sets
 * that flag and turns the portal off, and after that Update no longer checks the node.
 */
using UnityEngine;

public class TavernPortal : MonoBehaviour
{
    [SerializeField]
    private CabinPoweredNode node;
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private GameObject poweredOnParent;
    [SerializeField]
    private GameObject poweredOffParent;

    /// <summary>
    /// Node state from the previous frame; it starts false, so a node already powered at load
    /// switches the portal on in the first unpaused frame.
    /// </summary>
    private bool nodeWasOn;

    private void Update()
    {
        if (InGameOptions.Paused)
        {
            return;
        }

        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.SecretStatueFound))
        {
            if (node.Powered && !nodeWasOn)
            {
                SetPowered(true);
            }
            else if (!node.Powered && nodeWasOn)
            {
                SetPowered(false);
            }

            nodeWasOn = node.Powered;
        }
    }

    public void ShutDown()
    {
        GameData.SetFlagValue(GameData.MainProgressFlag.SecretStatueFound, true);
        SetPowered(false);
    }

    private void SetPowered(bool powered)
    {
        audioSource.volume = powered ? 1.0f : 0.0f;

        poweredOffParent.SetActive(!powered);
        poweredOnParent.SetActive(powered);

        if (powered)
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency("glitch", 0.25f);
        }
        else
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency("PotionMachine_Off", 0.25f);
        }
    }
}
