/*
 * Shows father and son only when HologramsEnabled is met and the current character is a Survivor
 * outside; this is checked on Start and every OnEnable, not each frame.
 */
using UnityEngine;

public class PasswordHologram : MonoBehaviour
{
    public GameObject father;
    public GameObject son;

    private void Start()
    {
        CheckSetActive();
    }

    private void OnEnable()
    {
        CheckSetActive();
    }

    private void CheckSetActive()
    {
        Character curChar = CharacterSelector.instance.currentCharacter;
        bool active = GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled) && curChar.Outside
            && curChar.type == Character.Type.Survivor;
        father.SetActive(active);
        son.SetActive(active);
    }
}
