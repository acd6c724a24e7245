/*
 * A vending machine that takes collected tokens one at a time until its required count reaches
 * zero. The remaining count is saved in the environment state's intVal and shown as a dollar price
 * at a quarter per token. A click is accepted only while the save file holds tokens and the count
 * is above zero. Each accepted click removes one token from the save file, lowers the count,
 * refreshes the display and plays effects. At zero the door volume is activated and the handle
 * shown. A machine already paid off is restored open without sounds or achievement.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class VendingMachineInteractable : EnvironmentInteractable {
    [Header("Vending Machine")]
    [SerializeField] private int tokensRequired;

    [Header("References")]
    [SerializeField] private TextMeshPro screenText;
    [SerializeField] private DoorVolume door;
    [SerializeField] private Animation anim;
    [SerializeField] private List<ParticleSystem> particles;
    [SerializeField] private Animation handleAnim;

    private void Awake() {
        if (SaveState == null) {
            GameData.CreateEnvironmentState(SaveId);
            SaveState.intVal = tokensRequired;
        }

        // The saved count always replaces the inspector value.
        tokensRequired = SaveState.intVal;
        UpdateTextDisplay();
        if (tokensRequired <= 0) SetOpen(true);
    }

    public override CursorType GetInteractionType() {
        if (CanDepositCoin()) return CursorType.Action;
        else return CursorType.Default;
    }

    public override void OnCursorSelectStart() {
        if (CanDepositCoin()) DepositCoin();
    }

    private void DepositCoin() {
        SaveLoad.SaveManager.saveFile.tokensFound--;
        SaveState.intVal = --tokensRequired;
        UpdateTextDisplay();
        AudioController.Instance.PlaySoundWithPitch("Shop_Buy", 0.8f);

        // The drop sound plays half a second after the purchase sound.
        CustomCoroutine.WaitThenExecute(0.5f, () => AudioController.Instance.PlaySoundMuffled("Teleporter_Drop", 250));

        anim.Play("vendingmachine_depositcoin");

        foreach (ParticleSystem ps in particles) {
            ps.Emit(25);
        }

        if (tokensRequired <= 0) SetOpen(false);
    }

    private bool CanDepositCoin() {
        return (SaveLoad.SaveManager.saveFile.tokensFound > 0 && tokensRequired > 0);
    }

    private void SetOpen(bool immediate) {
        // Opening means activating the door volume.
        door.gameObject.SetActive(true);

        if (!immediate) {
            AudioController.Instance.PlaySound("Orb_Lofi 3");

            CustomCoroutine.WaitThenExecute(1, () => {
                handleAnim.gameObject.SetActive(true);
                handleAnim.Play();
                AudioController.Instance.PlaySoundWithPitch("PieMachine_DoorClose", 0.8f, 1f);
            });
            // Only a live opening reports the achievement; restoring from the save does not.
            AchievementHelper.OnVendingMachineCracked(SaveId);
        }
        else
            handleAnim.gameObject.SetActive(true);
    }

    private void UpdateTextDisplay() {
        string s = "$";

        // Example: 7 tokens gives 1 dollar and 3 quarters. The text becomes "$1" plus 0.75
        // formatted as ".75", which is "$1.75". 4 tokens gives "$1.00".
        int dollars = Mathf.FloorToInt(tokensRequired / 4f);
        int quarters = tokensRequired - (dollars * 4);

        s += dollars.ToString();
        // The ".00" format drops the leading zero and uses the current culture's decimal
        // separator.
        s += (quarters * 0.25f).ToString(".00");

        screenText.text = s;
    }
}
