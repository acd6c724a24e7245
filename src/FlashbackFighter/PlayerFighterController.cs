/*
 * Reads player input each frame and turns it into strikes, crouch and jump defense, walking and
 * dashes, raising events that other code can listen to. Owned patches change the controls:
 * JumpReverse swaps the up and down buttons, and ForwardDash enables a double-tap forward dash.
 * SetMovementLocked blocks walking on one or both sides and clears the matching move flags, and
 * the button handling in Update respects those locks. Dashes move a LerpPosition target, so
 * locking movement also snaps that target back to the fighter.
 */
using UnityEngine;

namespace FlashbackFighter
{
  public class PlayerFighterController : FighterController
  {
    [HideInInspector]
    public float windFactor;
    [Header("Player")]
    [SerializeField]
    private bool noHoldToPunch;

    public event System.Action<StrikeType> StrikeInput;
    public event System.Action<DefenseState> DefenseInput;
    public event System.Action<bool> MoveInput;

    private bool movingLeft;
    private bool movingRight;
    private bool leftMovementLocked;
    private bool rightMovementLocked;
    private bool altStrike;

    private string UpInput
    {
      get
      {
        return GameData.FighterData.HasPatchOfType(PatchType.JumpReverse) ? "MoveDown" : "EnterDoor";
      }
    }
    private string DownInput
    {
      get
      {
        return GameData.FighterData.HasPatchOfType(PatchType.JumpReverse) ? "EnterDoor" : "MoveDown";
      }
    }

    private float leftMoveTapTime = 0f;
    private float rightMoveTapTime = 0f;
    private float leftDashTime = 0f;
    private float rightDashTime = 0f;
    private const float DOUBLE_TAP_THRESHOLD = 0.5f;
    private const float DASH_COOLDOWN = 0.5f;

    public void SetMovementLocked(bool locked)
    {
      SetMovementLocked(locked, locked);
    }

    public void SetMovementLocked(bool leftLocked, bool rightLocked)
    {
      leftMovementLocked = leftLocked;
      if (leftLocked)
      {
        movingLeft = false;
        anim.SetBool("movingback", false);
        InterruptKnockBack();
      }
      else if (Input.GetButton("MoveLeft") && enabled)
      {
        movingLeft = true;
      }
      rightMovementLocked = rightLocked;
      if (rightLocked)
      {
        movingRight = false;
        anim.SetBool("movingforward", false);
        InterruptKnockBack();
      }
      else if (Input.GetButton("MoveRight") && enabled)
      {
        movingRight = true;
      }
      if (leftLocked || rightLocked)
      {
        // Snaps the lerp target to the fighter's current position so that a pending dash can't
        // carry it into the locked side.
        GetComponent<LerpPosition>().Position = transform.position;
      }
    }

    public void ForceMove(bool left)
    {
      Move(left, !left);
    }

    void Update()
    {
      if (InGameOptions.Paused)
        return;

      var strikeType = DetermineStrikeType();
      // A strike counts only when punch input is present, no interactable blocks it and Strike
      // succeeds. Only then does the animation alternate and StrikeInput fire.
      if (PunchInput() && !(InteractableBlockingStrike() || !Strike(strikeType)))
      {
        altStrike = !altStrike;
        anim.SetBool("alternatestrike", altStrike);
        if (StrikeInput != null)
        {
          StrikeInput(strikeType);
        }
      }
      if (Input.GetButtonDown(DownInput))
      {
        SetDefenseState(DefenseState.Crouching);
        FireDefenseEvent(DefenseState.Crouching);
      }
      // Runs on every frame the down button is up, not just on release, unlike the jump handling
      // below.
      if (!Input.GetButton(DownInput))
      {
        SetDefenseState(DefenseState.Crouching, true);
      }
      if (Input.GetButton(DownInput) && Input.GetKeyDown(KeyCode.B))
      {
        // The down+B kick fires only when there is no opponent or the opponent is knocked out, and
        // not in the named scene. It shares the forward dash cooldown, so a dash at 10.0 s blocks
        // it until after 10.5 s.
        if ((Time.timeSinceLevelLoad - rightDashTime > DASH_COOLDOWN))
        {
          bool isDriveStage = SceneLoader.CurrentScene == "flashback_fighter_5";
          if (opponent == null || opponent.KnockedOut)
          {
            if (!isDriveStage)
            {
              anim.SetTrigger("fkick");
              Dash(false, false);
              AudioController.Instance.PlaySound("Cloud2_LandOn 3");
              AudioController.Instance.PlaySound("fireball");
            }
          }
        }
      }
      if (Input.GetButtonDown(UpInput))
      {
        SetDefenseState(DefenseState.Jumping);
        FireDefenseEvent(DefenseState.Jumping);
      }
      if (Input.GetButtonUp(UpInput))
      {
        SetDefenseState(DefenseState.Jumping, true);
      }
      // MOVEMENT
      if (Input.GetButtonDown("MoveLeft") && !leftMovementLocked)
      {
        movingLeft = true;
        movingRight = false;
        if (MoveInput != null)
        {
          MoveInput(true);
        }
        leftMoveTapTime = Time.timeSinceLevelLoad;
      }
      else if (Input.GetButtonUp("MoveLeft"))
      {
        movingLeft = false;
      }
      if (Input.GetButtonDown("MoveRight") && !rightMovementLocked)
      {
        movingLeft = false;
        movingRight = true;
        if (MoveInput != null)
        {
          MoveInput(false);
        }
        // A second press within 0.5 s of the last one is a double tap, e.g. presses at 3.2 s and
        // 3.6 s. It dashes forward when ForwardDash is owned or in the named scene. The tap time
        // is stored in either case.
        if (Time.timeSinceLevelLoad - rightMoveTapTime < DOUBLE_TAP_THRESHOLD)
        {
          if (GameData.FighterData.HasPatchOfType(PatchType.ForwardDash) || SceneLoader.CurrentScene == "flashback_sorceress_battle")
          {
            Dash(false);
          }
        }
        rightMoveTapTime = Time.timeSinceLevelLoad;
      }
      else if (Input.GetButtonUp("MoveRight"))
      {
        movingRight = false;
      }
      Move(movingLeft, movingRight);

      if (windFactor > 0)
      {
        ChangePosition(Vector2.left * (Time.deltaTime * windFactor), false);
      }

      AchievementHelper.CheckForKonamiCode();
    }

    protected override bool IsPerformingBlock(bool moveLeft, bool moveRight)
    {
      // Holding the button that points away from the opponent counts as blocking; rightSide
      // decides which button that is.
      return ((Input.GetButton("MoveLeft") && !rightSide) || (Input.GetButton("MoveRight") && rightSide));
    }

    private void Dash(bool left, bool doAnim = true)
    {
      // Each direction has its own cooldown. A dash within 0.5 s of the previous dash in the same
      // direction does nothing.
      if (left && (Time.timeSinceLevelLoad - leftDashTime > DASH_COOLDOWN)
       || (!left && (Time.timeSinceLevelLoad - rightDashTime > DASH_COOLDOWN)))
      {
        if (doAnim)
        {
          AudioController.Instance.PlaySound("swish2");
          anim.SetTrigger(left ? "dashback" : "dashforward");
        }
        // A forward dash multiplies by -1, so it moves the target 2.5 units toward +x.
        GetComponent<LerpPosition>().Position += Vector2.left * 2.5f * (left ? 1f : -1f);
        if (left)
        {
          leftDashTime = Time.timeSinceLevelLoad;
        }
        else
        {
          rightDashTime = Time.timeSinceLevelLoad;
        }
      }
    }

    private void FireDefenseEvent(DefenseState state)
    {
      if (DefenseInput != null)
      {
        DefenseInput(state);
      }
    }

    private bool PunchInput()
    {
      return noHoldToPunch ? Input.GetButtonDown("Confirm") : Input.GetButton("Confirm");
    }

    private StrikeType DetermineStrikeType()
    {
      float height = Cursor.instance.transform.position.y;
      // Strike height compares the cursor's y with the animator's y. More than 1.15 above is high,
      // above 0.35 below is mid and anything lower is low, e.g. a cursor 0.5 above gives mid.
      // While crouching the strike is always low.
      if (height > anim.transform.position.y + 1.15f && !Crouching)
      {
        return StrikeType.FastHigh;
      }
      else if (height > anim.transform.position.y - 0.35f && !Crouching)
      {
        return StrikeType.FastMid;
      }
      return StrikeType.FastLow;
    }
  }
}
