/*
 * Tavern camera built on CameraController. It registers a static instance, and each LateUpdate,
 * unless paused or shaking, it recomputes its target, bounds it, eases position and zoom toward it
 * and copies the main size to the light camera. It either follows the selected character, offset
 * upward by characterOffset, holds a focus point set through SetFocusPoint, or is zoomed out over
 * the origin. On Start it places itself directly and zooms in from a wider start size, fading in
 * from black unless returning from a flashback.
 */
using UnityEngine;

public class TavernCameraController : CameraController
{
    public static TavernCameraController instance;

    enum State
    {
        FollowCharacter,
        FocusPoint,
        ZoomedOut
    }

    /// <summary>
    /// Only FollowCharacter recomputes the target every frame; the other states keep the last
    /// intendedPosition. The default value is FollowCharacter.
    /// </summary>
    State state;

    [HideInInspector]
    public float characterOffset;

    /// <summary>
    /// This is the default upward shift of the target above the character's position, restored by
    /// DefaultCharacterOffset.
    /// </summary>
    const float CHARACTER_Y_OFFSET = 2.17f;

    [SerializeField]
    Camera UICamera;

    [SerializeField]
    Camera lightCamera;

    void Awake()
    {
        instance = this;
        DefaultCharacterOffset();
    }

    void Start()
    {
        FollowSelectedCharacter();
        ZoomFromStartScreen();
        MoveDirectlyToIntendedPosition();

        if (!FlashbackManager.returningFromFlashback)
            Effects.FadeIn(Color.black, 0.15f, true);
    }

    void LateUpdate()
    {
        if (InGameOptions.Paused) return;

        // While shaking, target tracking, easing and secondary-camera matching all pause.
        if (!shaking)
        {
            if (state == State.FollowCharacter)
                SetFollowCharacterPosition();

            BoundIntendedPosition(false);
            LerpCameraParameters();
            MatchSecondaryCamerasToMain();
        }
    }

    public void DefaultCharacterOffset()
    {
        characterOffset = CHARACTER_Y_OFFSET;
    }

    public void FollowSelectedCharacter()
    {
        state = State.FollowCharacter;
        SetFollowCharacterPosition();
        this.moveSpeed = 2f;

        float zoom = 5f;
        if (WorldManager.instance != null)
            zoom = WorldManager.instance.currentRoom.IsFloor ? 5f : 4.5f;

        SetZoom(zoom, 4f);
    }

    public override void SetFocusPoint(Vector2 focusPoint, float moveSpeed = 5f)
    {
        base.SetFocusPoint(focusPoint, moveSpeed);
        // The state is set after the base call, so LateUpdate stops overwriting the new focus
        // point with the character's position.
        state = State.FocusPoint;
    }

    public void SetFollowCharacterPosition()
    {
        float posY = CharacterSelector.instance.currentCharacter.transform.position.y + this.characterOffset;
        float posX = CharacterSelector.instance.currentCharacter.transform.position.x;
        intendedPosition = new Vector2(posX, posY);
        BoundIntendedPosition(false);
    }

    void ZoomFromStartScreen()
    {
        // The size starts at 5.5, wider than any target here, so an outside character, for
        // example, eases from 5.5 down to 4 at speed 2.
        GetComponent<Camera>().orthographicSize = 5.5f;
        this.moveSpeed = 2f;
        float zoom = WorldManager.instance.currentRoom.IsFloor ? 5f : 4.5f;
        // Being outside overrides the room-based zoom.
        if (CharacterSelector.instance.currentCharacter.Outside)
            zoom = 4f;
        SetZoom(zoom, 2f);
    }

    void ZoomOutCamera()
    {
        // Zooming out centres the view on the origin at size 16.5. The ZoomedOut state stops
        // character following from moving it.
        this.intendedPosition = Vector2.zero;
        SetZoom(16.5f, 5f);
        state = State.ZoomedOut;
    }

    protected override void MatchSecondaryCamerasToMain()
    {
        // Only the orthographic size is copied, and only to the light camera.
        lightCamera.orthographicSize = GetComponent<Camera>().orthographicSize;
    }
}
