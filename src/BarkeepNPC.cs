/*
 * Drives a wandering barkeep through a small state machine: Update acts on the current state each
 * frame, SwitchToState sets up a new state's target and animation, and MoveTowardsPoint calls
 * OnReachedPoint when a walk ends. The main-progress flags, read through
 * CurrentObjectiveIsTalkToBarkeep, decide whether he beckons the player. Trigger callbacks keep a
 * list of overlapping characters, so he does not settle down next to anyone other than the current
 * character. DoMoveToPoint lets scripted events take over his movement.
 */
using UnityEngine;
using System.Collections.Generic;

public class BarkeepNPC : MonoBehaviour 
{
    [SerializeField]
    private CharacterAnimationController animController;
    [SerializeField]
    private float leftBound;
    [SerializeField]
    private float rightBound;
    [SerializeField]
    private RoomAudioSource wheelchairAudio;

    private State state;

    /// <summary>
    /// Seconds spent idle so far; it is compared with stateWait, which starts at 4 and is rerolled
    /// between 4 and 12 on each arrival.
    /// </summary>
    private float stateTimer;
    private float stateWait = 4f;
    private Vector2 targetPoint;
    /// <summary>
    /// The direction is fixed when the target is chosen, and MoveTowardsPoint uses it to tell when
    /// the target has been crossed.
    /// </summary>
    private bool movingLeft;

    private const float MOVE_SPEED = 1f;

    private List<Character> overlappingCharacters = new List<Character>();

    public enum State
    {
        Idle,
        Moving,
        Dialogue,
        Beckoning,
        ExternalControl,
    }

    /// <summary>
    /// True when someone other than the current character overlaps. Example: a list of {current,
    /// other} gives 2 - 1 = 1, which is true, while {current} alone gives 0, which is false.
    /// </summary>
    private bool OverlappingCharacter
    {
        get
        {
            bool overlappingCurrentCharacter = overlappingCharacters.Contains(CharacterSelector.instance.currentCharacter);
            int count = overlappingCharacters.Count - (overlappingCurrentCharacter ? 1 : 0);
            return count > 0;
        }
    }

    private void Awake()
    {
        wheelchairAudio.Silenced = true;
    }

    private void Update()
    {
        if (InGameOptions.Paused) return;

        //Check to see if told to start initial dialogue
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) && 
            !GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted) &&
            !CurrentObjectiveIsTalkToBarkeep())
        {
            return;
        }

        switch (state)
        {
            case State.Idle:
                stateTimer += Time.deltaTime;
                if (stateTimer > stateWait)
                {
                    stateTimer = 0f;
                    SwitchToState(State.Moving);
                }
                wheelchairAudio.Silenced = true;

                // This is checked on every idle frame, after the timer. While talking is the
                // objective, he beckons at once, or walks off again if another character is beside
                // him.
                if (CurrentObjectiveIsTalkToBarkeep())
                {
                    if (OverlappingCharacter)
                        SwitchToState(State.Moving);
                    else
                        SwitchToState(State.Beckoning);
                }

                break;

            case State.Beckoning:
                //Look at the current character
                Vector2 p = CharacterSelector.instance.currentCharacter.transform.position;
                if (p.x > transform.position.x)
                    animController.SetFacing(Facing.Right);
                else
                    animController.SetFacing(Facing.Left);

                //Once conversation becomes available, return to idle
                if (!CurrentObjectiveIsTalkToBarkeep())
                    SwitchToState(State.Idle);
                
                break;

            //Used for scripted events
            case State.ExternalControl:
                MoveTowardsPoint(targetPoint);
                break;

            case State.Moving:
                MoveTowardsPoint(targetPoint);
                wheelchairAudio.Silenced = false;
                break;

            case State.Dialogue:
                wheelchairAudio.Silenced = true;
                break;

        }
    }

    /// <summary>
    /// Handles entry into a state and is also used by the state logic itself. ExternalControl has
    /// no case here, because DoMoveToPoint sets it directly.
    /// </summary>
    public void SwitchToState(State newState)
    {
        state = newState;

        switch (newState)
        {
            case State.Idle:
                animController.GetComponent<Animator>().SetBool("beckoning", false);
                break;

            case State.Moving:
                // Only x is random, within the configured bounds; y stays put, so he walks
                // horizontally. The new point may be on either side of him.
                targetPoint = new Vector2(Random.Range(leftBound, rightBound), transform.position.y);
                movingLeft = targetPoint.x < transform.position.x;
                animController.GetComponent<Animator>().SetBool("beckoning", false);
                break;

            case State.Dialogue:
                animController.SetWalking(false, MOVE_SPEED);
                animController.GetComponent<Animator>().SetBool("beckoning", false);
                break;

            case State.Beckoning:
                animController.SetWalking(false, MOVE_SPEED);
                animController.GetComponent<Animator>().SetBool("beckoning", true);
                break;
        }

    }

    /// <summary>
    /// Assigns the state field directly, so none of the animator setup in SwitchToState runs.
    /// Unmuting here covers the walk, since the ExternalControl case does not touch the audio.
    /// </summary>
    public void DoMoveToPoint(Vector2 point)
    {
        targetPoint = point;
        movingLeft = targetPoint.x < transform.position.x;
        wheelchairAudio.Silenced = false;

        state = State.ExternalControl;
    }

	void OnTriggerEnter2D (Collider2D other)
    {
        if (OtherIsCharacter(other))
        {
            // A character with several trigger colliders is added once per collider, and each exit
            // removes one entry.
            overlappingCharacters.Add(other.GetComponent<Character>());
        }
    }

    void OnTriggerExit2D (Collider2D other)
    {
        if (OtherIsCharacter(other) && overlappingCharacters.Contains(other.GetComponent<Character>()))
        {
            overlappingCharacters.Remove(other.GetComponent<Character>());
        }
    }

    /// <summary>
    /// True only when the collider is not null and its own GameObject has a Character component.
    /// </summary>
    bool OtherIsCharacter(Collider2D other)
    {
        if (other != null)
        {
            Character character = other.GetComponent<Character>();
            if (character != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Under external control he stops and stays in that state, and this repeats each frame while
    /// the point is behind him. Otherwise he rests for a random 4–12 s, or picks a new point if
    /// another character is still beside him.
    /// </summary>
    void OnReachedPoint()
    {
        if (state == State.ExternalControl)
        {
            animController.SetWalking(false, MOVE_SPEED);
            wheelchairAudio.Silenced = true;
        }
        else if (!OverlappingCharacter)
        {
            // Setting the field bypasses SwitchToState. The beckoning bool is already false from
            // the Moving setup.
            state = State.Idle;
            stateWait = Random.Range(4f, 12f);
            animController.SetWalking(false, MOVE_SPEED);
        }
        else
        {
            SwitchToState(State.Moving);
        }
    }

    void MoveTowardsPoint(Vector2 point)
    {
        //Move the barkeep
        if (movingLeft)
        {
            // The point is reached once x passes it, possibly overshooting by one frame's step.
            // Example: at 1 unit/s and 0.02 s per frame, each step is 0.02, so a point 0.5 to the
            // left takes about 25 frames.
            if (point.x < transform.position.x)
            {
                transform.position = new Vector2(transform.position.x + Time.deltaTime * -MOVE_SPEED, transform.position.y);
                animController.SetWalking(true, MOVE_SPEED);
                animController.SetFacing(Facing.Left);
            }
            else
            {
                OnReachedPoint();
            }
        }
        else if (!movingLeft) 
        {
            if (point.x > transform.position.x)
            {
                transform.position = new Vector2(transform.position.x + Time.deltaTime * MOVE_SPEED, transform.position.y);
                animController.SetWalking(true, MOVE_SPEED);
                animController.SetFacing(Facing.Right);
            }
            else
            {
                OnReachedPoint();
            }
        }
    }

    /// <summary>
    /// Only the first chapter whose flashback-started flag is still unmet is examined. Example: if
    /// the platformer and fighter flags are met but not the sorceress one, only the sorceress block
    /// runs. Once the FPP flashback has started, this always returns false.
    /// </summary>
    bool CurrentObjectiveIsTalkToBarkeep()
    {
        //PLAY THROUGH PLATFORMER LEVELS
        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted))
        {
            if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.P1TalkInstructionsGiven))
                return true;
            else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.P1TalkedToFighter) &&
              GameData.ProgressFlagMet(GameData.MainProgressFlag.P1TalkedToFirstPersonProtagonist) &&
              GameData.ProgressFlagMet(GameData.MainProgressFlag.P1TalkedToSorceress) &&
              GameData.ProgressFlagMet(GameData.MainProgressFlag.P1TalkedToSpacemarine) &&
              GameData.ProgressFlagMet(GameData.MainProgressFlag.P1TalkedToSurvivor) &&
              !GameData.ProgressFlagMet(GameData.MainProgressFlag.KeyInstructionsGiven))
                return true;
        }
        //PLAY THROUGH FIGHTER LEVELS
        else if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted))
        {
            // While the fighter levels are in play, he keeps calling a platformer current
            // character over.
            if (CharacterSelector.instance.currentCharacter.type == Character.Type.Platformer)
                return true;
            else if (!GameData.DialogueEventOccurred("GiveBryceKey"))
                return true;
            else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.PieGivenToBarkeep) && !GameData.DialogueEventOccurred("SorceressPieInstruction"))
                return true;
        }
        //PLAY THROUGH SORCERESS LEVELS
        else if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted))
        {
            if (CharacterSelector.instance.currentCharacter.type == Character.Type.Fighter)
                return true;
            else if (!GameData.DialogueEventOccurred("SorceressRoomInstruction") && !GameData.ProgressFlagMet(GameData.MainProgressFlag.HeadlampFound))
                return true;
        }
        //PLAY THROUGH SURVIVOR LEVELS
        else if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted))
        {
            //At start of survivor levels, repeatedly ask Barkeep to activate holograms until activated
            if (CharacterSelector.instance.currentCharacter.type == Character.Type.Sorceress)
                return true;
            else if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled))
                return true;
        }
        //PLAY THROUGH SPACEMARINE LEVELS
        else if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted))
        {
            if (!GameData.DialogueEventOccurred("Part5HideInstruction"))
                return true;
        }
        //PLAY THROUGH FPP LEVELS
        else if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.FPPFlashbackStarted))
        {
            // This is the only case in the last chapter, and it applies only to the FPP character
            // before the front doors are revealed.
            if (CharacterSelector.instance.currentCharacter.type == Character.Type.FirstPersonProtagonist && !GameData.ProgressFlagMet(GameData.MainProgressFlag.FrontDoorsRevealed))
                return true;
        }
        
        return false;
    }
}
