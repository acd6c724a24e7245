/*
 * Singleton that owns the rooms and moves the camera and characters between them; rooms form trees
 * through containingRoom, each rooted at a main floor. Awake places characters from the save file
 * and activates the selected character's room, instantly when that room is not a floor; Start then
 * runs its OnEnter. GoToRoomThroughDoor swaps floor to floor at once and uses the faded
 * DoEnterRoom or DoExitRoom coroutines otherwise. EnterRoom is the shared last step: it sets
 * currentRoom, raises ChangeRoom and may save.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SaveLoad;

public class WorldManager : MonoBehaviour
{
    public static WorldManager instance;
    public Room currentRoom;
    [HideInInspector]
    public List<Room> rooms;
    [HideInInspector]
    public int editorSelectedScreenIndex;
    [HideInInspector]
    public int editorToggleEnabledScreenIndex;

    public event Action<Room> ChangeRoom;

    /// <summary>
    /// True for the duration of DoEnterRoom and DoExitRoom.
    /// </summary>
    public bool TransitioningRoom { get; set; }

    private void Awake()
    {
        instance = this;
        // Starts with only main floors active; the room to show is switched on below.
        TurnFloorsOnRoomsOff();
        PlaceCharactersInRooms(SaveManager.saveFile.characterRoomPlacements);

        Room characterRoom = CharacterSelector.instance.currentCharacter.currentRoom;
        if (!characterRoom.IsFloor)
        {
            // callOnEnter is false here; Start calls OnEnter on currentRoom afterwards.
            InstantEnterRoom(characterRoom, false);
        }
        else
        {
            EnterRoom(characterRoom, false);
        }
    }

    private void Start()
    {
        currentRoom.OnEnter();
    }

    public void PlaceCharactersInRooms(List<RoomPlacement> placements)
    {
        foreach (RoomPlacement placement in placements)
        {
            if (placement.character != Character.Type.Other)
            {
                Character character = CharacterSelector.instance.GetCharacter(placement.character);
                Room room = rooms.Find((x) => x.name == placement.roomName);
                character.currentRoom = room;
                character.transform.parent = room.transform;
                // Only x comes from the save; y is recomputed from the room's floor height.
                character.transform.position = new Vector2(placement.position.x, GetCharacterGroundedHeight(character));

                if (placement.outside)
                {
                    character.SetOutside(true);
                }
            }
        }

        PlaceCharacterExceptions();
    }

    private void PlaceCharacterExceptions()
    {
        Character platformer = CharacterSelector.instance.GetCharacter(Character.Type.Platformer);
        // A platformer saved in the crawlspace after its flashback began is moved to the room
        // named SEWER MAZE - 5, keeping its x.
        if (GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted) && platformer.currentRoom.type == Room.Type.SecondFloorCrawlspace)
        {
            platformer.currentRoom = rooms.Find((x) => x.name == "SEWER MAZE - 5");
            platformer.transform.parent = platformer.currentRoom.transform;
            platformer.transform.position = new Vector2(platformer.transform.position.x, GetCharacterGroundedHeight(platformer));
        }
    }

    public float GetCharacterGroundedHeight(Character character)
    {
        // 2.25 units above the room's floor; for example, a floor at -3 gives -0.75.
        return character.currentRoom.GetFloorHeight() + 2.25f;
    }

    public void GoToRoomThroughDoor(Room room)
    {
        // Cancels any fade still running, so two transitions never overlap.
        StopAllCoroutines();

        // Floor to floor swaps at once. Moving to a room with no containing room, or from a nested
        // room to its container, fades through DoExitRoom. Any other move fades through
        // DoEnterRoom.
        if (!BothRoomsAreMainFloors(room, currentRoom))
        {
            if (room.containingRoom == null || currentRoom.containingRoom == room)
            {
                StartCoroutine(DoExitRoom(currentRoom, room));
            }
            else
            {
                ExitRoom(currentRoom);
                StartCoroutine(DoEnterRoom(room));
            }
        }
        else
        {
            ExitRoom(currentRoom);
            EnterRoom(room);
        }
    }

    public void EnterRoom(Room room, bool callOnEnter = true)
    {
        currentRoom = room;

        room.SetObjectsActive(true);
        if (callOnEnter)
        {
            room.OnEnter();
        }

        if (ChangeRoom != null)
            ChangeRoom(room);

        // Rooms flagged SaveOnEnter save after OnEnter and the ChangeRoom listeners have run.
        if (room.SaveOnEnter)
             SaveManager.Save();
    }

    public void ExitRoom(Room room)
    {
        room.SetObjectsActive(false);
        room.OnExit();
    }

    public bool BothRoomsAreMainFloors(Room room1, Room room2)
    {
        return (room1 == null || room1.IsFloor) && (room2 == null || room2.IsFloor);
    }

    private void TurnFloorsOnRoomsOff()
    {
        foreach (Room room in rooms)
        {
            room.gameObject.SetActive(room.IsFloor);
        }
    }

    private void SetFloorsActive(bool active)
    {
        foreach (Room room in rooms)
        {
            if (room.IsFloor)
            {
                room.gameObject.SetActive(active);
            }
        }
    }

    private Room GetRootFloor(Room room)
    {
        if (room.containingRoom == null)
        {
            return room;
        }
        else
        {
            return GetRootFloor(room.containingRoom);
        }
    }

    /// <summary>
    /// Sets the active state of every room whose root floor matches this room's root, the floor
    /// included.
    /// </summary>
    private void SetAllRoomsInHierarchyActive(Room room, bool active)
    {
        Room rootFloor = GetRootFloor(room);
        foreach (Room r in rooms)
        {
            if (GetRootFloor(r) == rootFloor)
            {
                r.gameObject.SetActive(active);
            }
        }
    }

    public void InstantEnterRoom(Room room, bool callOnEnter = true)
    {
        TavernCameraController.instance.SetBoundsObjects(room.leftBound, room.rightBound);

        TavernCameraController.instance.SetZoom(4.5f, 2.0f);

        // Hides the room's whole tree and then shows only the target; when the target is nested,
        // every main floor is hidden too.
        SetAllRoomsInHierarchyActive(room, false);
        room.gameObject.SetActive(true);

        if (!room.IsFloor)
        {
            SetFloorsActive(false);
        }

        EnterRoom(room, callOnEnter);
    }

    private IEnumerator DoEnterRoom(Room room)
    {
        TransitioningRoom = true;

        TavernCameraController.instance.Effects.FadeOut(Color.black, 2.0f);
        TavernCameraController.instance.SetBoundsObjects(room.leftBound, room.rightBound);
        // Bounds change at once; zoom goes to 4.5, or to 4.0 when the character is outside.
        yield return new WaitForSeconds(0.15f);
        TavernCameraController.instance.SetZoom(4.5f, 5.0f);
        if(CharacterSelector.instance.currentCharacter.Outside)
        {
            TavernCameraController.instance.SetZoom(4.0f, 5.0f);
        }
        yield return new WaitForSeconds(0.2f);
        // Movement unblocks 0.35 seconds into the fade, before the rooms are swapped.
        CharacterSelector.instance.currentCharacter.Movement.SetMovementBlocked(false);
        SetAllRoomsInHierarchyActive(room, false);
        room.gameObject.SetActive(true);

        if (!room.IsFloor)
        {
            SetFloorsActive(false);
        }

        // EnterRoom, and with it OnEnter, runs only after the camera is close to its target and
        // the fade-in has begun.
        yield return StartCoroutine(FadeInWhenClose());
        EnterRoom(room);

        TransitioningRoom = false;
    }

    private IEnumerator DoExitRoom(Room room, Room newRoom)
    {
        TransitioningRoom = true;
        // Camera movement stays locked while the old room is still shown and is released once the
        // new bounds are set.
        TavernCameraController.instance.lockMovement = true;

        // Zooms to 5.0 when returning to a floor and to 4.0 when the character is outside;
        // otherwise the zoom is left unchanged.
        if (newRoom.IsFloor)
        {
            TavernCameraController.instance.SetZoom(5.0f, 5.0f);
        }
        else if(CharacterSelector.instance.currentCharacter.Outside)
        {
            TavernCameraController.instance.SetZoom(4.0f, 5.0f);
        }

        TavernCameraController.instance.Effects.FadeOut(Color.black, 2.0f);
        yield return new WaitForSeconds(0.2f);
        CharacterSelector.instance.currentCharacter.Movement.SetMovementBlocked(false);

        // Only the exited room is turned off, not its whole tree; returning to a floor reactivates
        // every main floor.
        ExitRoom(room);
        room.gameObject.SetActive(false);
        newRoom.gameObject.SetActive(true);

        if (newRoom.IsFloor)
        {
            SetFloorsActive(true);
        }

        TavernCameraController.instance.SetBoundsObjects(newRoom.leftBound, newRoom.rightBound);
        TavernCameraController.instance.lockMovement = false;
        yield return StartCoroutine(FadeInWhenClose());
        EnterRoom(newRoom);

        TransitioningRoom = false;
    }

    private IEnumerator FadeInWhenClose()
    {
        // Polls each frame until the camera is within 2.5 units of its target; there is no
        // timeout.
        while (!TavernCameraController.instance.WithinRangeOfTarget(2.5f))
        {
            yield return new WaitForEndOfFrame();
        }

        TavernCameraController.instance.Effects.FadeIn(Color.black, 2.0f, false);
    }
}
