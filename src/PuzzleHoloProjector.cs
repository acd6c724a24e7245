/*
 * Hides a set of dependent holograms while the projector is blocked. It is blocked by the cursor
 * resting on it or by the top object of a stack in its slot covering the projector's position.
 * Each frame, once holograms are enabled in game progress, it compares the blocked state with the
 * last frame. On a change it toggles the holograms, raises BecomeBlocked or BecomeUnblocked and
 * may play a sound. A Rays child, if present, shows only while the projector is unblocked and a
 * dependent hologram is visible.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PuzzleHoloProjector : HoloProjector
{
    public ObjectSlot stackingSlot;
    /// <summary>
    /// Objects with these GameObject names never block.
    /// </summary>
    private readonly List<string> NONBLOCKING_ITEMS = new List<string>
    {
        "StackingItem_Cage"
    };

    public bool Blocked => blocked;
    private bool blocked;

    public event Action BecomeBlocked;
    public event Action BecomeUnblocked;

    [SerializeField]
    private List<SpriteRenderer> dependantHolograms = new List<SpriteRenderer>();
    private GameObject rays;
    private bool cursorIsBlocking;
    private bool wasBlocked = false;

    protected override void Start()
    {
        base.Start();

        // The local shadows the field, so the field is assigned through this.
        Transform rays = transform.Find("Rays");
        if (rays != null)
            this.rays = rays.gameObject;

        // Starting wasBlocked opposite the real state makes the first checked frame run a
        // transition, so the holograms and listeners match the initial state.
        if (!IsBlocked())
            wasBlocked = true;
    }

    protected virtual void Update()
    {
        if (InGameOptions.Paused)
            return;

        if (!GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled))
            return;

        blocked = IsBlocked();

        if (!wasBlocked && blocked)
        {
            EnableHolograms(false);
            BecomeBlocked?.Invoke();
            if (dependantHolograms.Count > 0)
            {
                // Find yields a renderer or null, and Unity's object-to-bool conversion turns this
                // into a test of whether any dependent hologram is active.
                if (dependantHolograms.Find(x => x.gameObject.activeInHierarchy))
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("Hologram_On", 0.2f, 1, 1, "");
                }
            }
        }
        if (wasBlocked && !blocked)
        {
            EnableHolograms(true);
            BecomeUnblocked?.Invoke();
            if (dependantHolograms.Count > 0)
            {
                if (dependantHolograms.Find(x => x.gameObject.activeInHierarchy))
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("Hologram_On", 0.2f, 1, 1, "");
                }
            }
        }
        wasBlocked = blocked;

        if (rays != null)
        {
            bool holoActive = false;
            foreach (var dependant in dependantHolograms)
                if (dependant.enabled && dependant.gameObject.activeInHierarchy)
                    holoActive = true;

            rays.SetActive(dependantHolograms.Count > 0 && !blocked && holoActive);
        }
    }

    public override int GetPriority()
    {
        return -1;
    }

    public override CursorType GetInteractionType()
    {
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled))
            return CursorType.Cover;
        return CursorType.Default;
    }

    public override void OnCursorEnter()
    {
        cursorIsBlocking = true;
    }

    public override void OnCursorExit(bool wasDragOff)
    {
        cursorIsBlocking = false;
    }

    private void EnableHolograms(bool enable)
    {
        foreach (var dependant in dependantHolograms)
        {
            dependant.enabled = enable;

            // When present, the distance component is switched together with the renderer.
            DistanceActivatedHologram distanceComponent = dependant.GetComponent<DistanceActivatedHologram>();
            if (distanceComponent != null)
                distanceComponent.enabled = enable;
        }
    }

    private bool IsBlocked()
    {
        if (cursorIsBlocking)
            return true;

        if (stackingSlot != null)
        {
            // Only the top of the stack counts; an empty slot means unblocked.
            GrabbableObject topObject = GetTopStackedObject(stackingSlot);
            if (topObject == null)
                return false;

            // Blocks when the top object is not listed as nonblocking and its BoxCollider2D
            // contains the projector's position; that object must have a BoxCollider2D.
            return !NONBLOCKING_ITEMS.Contains(topObject.name) && topObject.GetComponent<BoxCollider2D>().OverlapPoint(transform.position);
        }
        return false;
    }

    /// <summary>
    /// Walks down the stack: a stackable object leads into its own stacking slot, and a plain
    /// object ends the walk and is returned.
    /// </summary>
    private GrabbableObject GetTopStackedObject(ObjectSlot slot)
    {
        ObjectSlot prevSlot = slot;
        ObjectSlot currentSlot = slot;
        while (currentSlot.currentObject != null)
        {
            var stackable = currentSlot.currentObject.GetComponent<StackingGrabbableObject>();
            if (stackable != null)
            {
                prevSlot = currentSlot;
                currentSlot = stackable.stackingSlot;
            }
            else
            {
                return currentSlot.currentObject;
            }
        }

        // Reached when a slot is empty. It returns the last stackable found, or null when the
        // starting slot was empty; for example, stackable A with an empty slot returns A.
        return prevSlot.currentObject;
    }
}
