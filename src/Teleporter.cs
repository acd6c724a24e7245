/*
 * A pad that carries a character to another room. It is on only if its progress flag was met at
 * Start. Inside an on pad, once no move key is held, the character is pushed up onto the base and
 * locked there. Left or right pushes it off, and EnterDoor sends it to the destination room at
 * positionX. lastTeleportTime is static, so a teleport blocks every pad for two seconds.
 */
using UnityEngine;

public class Teleporter : CharacterCollisionVolume
{
    /// <summary>
    /// Shared by every Teleporter and reset by each one's Start, so a scene load also begins with
    /// the two-second cooldown.
    /// </summary>
    private static float lastTeleportTime = 0.0f;

    [SerializeField]
    private GameData.MainProgressFlag progressFlag;

    [Header("Destination")]
    [SerializeField]
    private Room room;
    /// <summary>
    /// Destination x only; y comes from the grounded height once the character is in the
    /// destination room.
    /// </summary>
    [SerializeField]
    private float positionX;

    [Header("References")]
    [SerializeField]
    private Sprite onSprite;
    [SerializeField]
    private Sprite offSprite;
    [SerializeField]
    private Transform teleporterBase;

    /// <summary>
    /// Set when a character enters an on pad and cleared by StepOn, so stepping on happens once per
    /// entry, after the move keys are released.
    /// </summary>
    private bool waitingToStepOn;
    private bool on;

    private void Start()
    {
        if (GameData.ProgressFlagMet(progressFlag))
        {
            SetOn(true);
        }
        else
        {
            SetOn(false);
        }

        lastTeleportTime = Time.timeSinceLevelLoad;
    }

    public void Drop()
    {
        GetComponentInChildren<Animation>().Play();
    }

    protected override void OnCharacterCollision(Character character)
    {
        if (on)
        {
            waitingToStepOn = true;
        }
    }

    protected override void OnCharacterExit(Character character)
    {
        if (on)
        {
            StepOff();
        }
    }

    private void StepOn()
    {
        waitingToStepOn = false;

        Character character = CharacterSelector.instance.currentCharacter;
        // Pushes the character to the pad's x and 1.8 units above the base's y, then blocks
        // movement so it stays on the pad.
        character.Movement.PushToPosition(new Vector2(transform.position.x, teleporterBase.transform.position.y + 1.8f), 6.0f, true);
        character.Movement.SetMovementBlocked(true);

        CheckShowHint();
        SetParticlesInForeground(true);
    }

    private void StepOff()
    {
        waitingToStepOn = false;

        CheckShowHint();
        SetParticlesInForeground(false);

        Character character = CharacterSelector.instance.currentCharacter;
        // Puts the character back at the room's grounded height, undoing the raised stance from
        // StepOn, and syncs CharacterMovement to that spot.
        character.transform.position = new Vector2(character.transform.position.x, WorldManager.instance.GetCharacterGroundedHeight(character));
        character.GetComponent<CharacterMovement>().SetPosition(character.transform.position);
    }

    private void SetParticlesInForeground(bool inForeground)
    {
        // Particles render on the front environment layer while the character stands on the pad
        // and on the back layer otherwise.
        teleporterBase.GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = inForeground ? "EnvironmentFront" : "EnvironmentBack";
    }

    private void SetOn(bool on)
    {
        this.on = on;
        teleporterBase.GetComponentInChildren<ParticleSystem>().gameObject.SetActive(on);
        teleporterBase.GetComponent<SpriteRenderer>().sprite = on ? onSprite : offSprite;
    }

    private bool RecentlyTeleported()
    {
        // True for 2 seconds after the last teleport or level load; for example, after a teleport
        // at 10.0 s, use is allowed again from 12.0 s.
        return Time.timeSinceLevelLoad - lastTeleportTime < 2.0f;
    }

    private void CheckShowHint()
    {
        if (SelectedCharacterInVolume())
        {
            ControlsHintManager.instance.ShowEnterDoor(true);
        }
        else
        {
            ControlsHintManager.instance.ShowEnterDoor(false);
        }
    }

    private void Teleport()
    {
        AudioController.Instance.PlaySound("Teleporter_Use");

        lastTeleportTime = Time.timeSinceLevelLoad;
        Character character = CharacterSelector.instance.currentCharacter;
        character.EnterRoom(room);
        WorldManager.instance.GoToRoomThroughDoor(room);
        character.transform.position = new Vector2(positionX, WorldManager.instance.GetCharacterGroundedHeight(character));
        // Lifts the movement block that StepOn set.
        character.Movement.SetMovementBlocked(false);
    }

    private void Update()
    {
        if (InGameOptions.Paused)
        {
            return;
        }

        if (on)
        {
            if (SelectedCharacterInVolume())
            {
                if (!Input.GetButton("MoveLeft") && !Input.GetButton("MoveRight"))
                {
                    if (waitingToStepOn)
                    {
                        StepOn();
                    }
                }

                ControlsHintManager.instance.ShowEnterDoorEnabled(!RecentlyTeleported());

                CharacterMovement movement = CharacterSelector.instance.currentCharacter.Movement;
                float characterHeight = WorldManager.instance.GetCharacterGroundedHeight(CharacterSelector.instance.currentCharacter);

                if (Input.GetButtonDown("MoveLeft"))
                {
                    movement.SetMovementBlocked(false);
                    // Stepping off pushes the character 0.25 units to the chosen side at ground
                    // height and moves the particles behind it.
                    movement.PushToPosition(new Vector2(transform.position.x - 0.25f, characterHeight), 6.0f, false);
                    SetParticlesInForeground(false);
                }
                if(Input.GetButtonDown("MoveRight"))
                {
                    movement.SetMovementBlocked(false);
                    movement.PushToPosition(new Vector2(transform.position.x + 0.25f, characterHeight), 6.0f, false);
                    SetParticlesInForeground(false);
                }

                // Audio is at full volume only while the selected character is inside an on pad.
                if (on)
                {
                    GetComponent<AudioSource>().volume = 1.0f;
                    if (Input.GetButtonDown("EnterDoor") && !RecentlyTeleported())
                    {
                        // The character leaves this volume's occupant list before being moved to
                        // the destination room.
                        currentCharacters.Remove(CharacterSelector.instance.currentCharacter);
                        Teleport();
                    }
                }
            }
            else
            {
                GetComponent<AudioSource>().volume = 0.0f;
            }
        }
    }
}
