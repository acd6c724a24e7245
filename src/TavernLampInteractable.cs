/*
 * A lamp toggled by clicking, with its state saved in the environment state's boolVal. Awake
 * restores the saved state silently.
 */
using UnityEngine;

public class TavernLampInteractable : EnvironmentInteractable {
    public bool on;
    [SerializeField] private GameObject lampLight;

    private void Awake() {
        if (SaveState == null) {
            GameData.CreateEnvironmentState(SaveId);
            // The inspector value of on seeds the save only the first time; afterwards the save
            // wins.
            SaveState.boolVal = on;
        }

        on = SaveState.boolVal;
        SetOn(on, false);
    }

    public override void OnCursorSelectStart() {
        SetOn(!on, true);
    }

    private void SetOn(bool on, bool sound) {
        this.on = on;
        SaveState.boolVal = on;
        lampLight.SetActive(on);
        if (sound) AudioController.Instance.PlayRandomSound("Breaker_Flip");
    }
}
