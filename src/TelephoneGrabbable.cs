/*
 * A ringing telephone that can be grabbed until the GameStarted flag is set. Before the flag,
 * releasing it or dragging it off stops the ringing animation and sound, then defers to the base
 * grab handling. After the flag it shows the default cursor, ignores these events, and Start
 * silences it.
 */
using UnityEngine;

public class TelephoneGrabbable : GrabbableObject {
    [Header("Telephone Grabbable")]
    [SerializeField] private Animator anim;
    [SerializeField] private AudioSource ringingSource;

    private void Start() {
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted))
            StopAnimation();
    }

    public override CursorType GetInteractionType() {
        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted))
            return base.GetInteractionType();
        return CursorType.Default;
    }

    public override void OnCursorSelectEnd() {
        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted)) {
            StopAnimation();

            base.OnCursorSelectEnd();
        }
    }

    public override void OnCursorExit(bool wasDragOff) {
        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted)) {
            if (wasDragOff)
                StopAnimation();
            base.OnCursorExit(wasDragOff);
        }
    }

    private void StopAnimation() {
        anim.enabled = false;
        // Disabling the Animator leaves the last pose it wrote, so the transform is reset to rest
        // by hand.
        anim.transform.localRotation = Quaternion.identity;
        anim.transform.localPosition = Vector2.zero;
        ringingSource.Stop();
    }
}
