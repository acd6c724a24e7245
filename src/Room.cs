/*
 * Describes one room: its type, bounds, floor height and the objects to show while inside, with
 * empty virtual enter, exit and start hooks for subclasses. Rooms nest through containingRoom, and
 * a room without one is a floor.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Room : MonoBehaviour
{
    public enum Type
    {
        Any,
        FirstFloor,
        SecondFloor,
        GuestRoom1,
        GuestRoom2,
        GuestRoom3,
        GuestRoom4,
        CellarFloor,
        SewerRoom,
        GuestRoomCloset1,
        SecondFloorCrawlspace,
        Kitchen,
        CellarLaboratory,
        SecondFloorBalcony,
        TheAttic,
        ControlRoom,
        Armory,
        OutsideFront,
        Cabin,
        SecretCloset1,
        SecretCloset2,
        SecretCloset3,
        Outhouse,
        PortalDestination
    }

    public Type type;

    public Room containingRoom; //The room containing this room, if this is an upstairs

    public Transform leftBound; //Furthest left position possible in this room
    public Transform rightBound; //Furthest right position possible in this room

    public Transform floorHeightMarker; //Y position of the floor of this room

    [SerializeField]
    private List<GameObject> activeWhileInside;

    /// <summary>
    /// Read-only outside through SaveOnEnter; defaults to true.
    /// </summary>
    [SerializeField]
    private bool saveOnEnter = true;
    public bool SaveOnEnter => saveOnEnter;

    public virtual void OnEnter()
    {
    }

    public virtual void OnExit()
    {
    }

    public static bool ObjectsInSameRoom(Transform obj1, Transform obj2)
    {
        return CustomTransform.GetComponentInParent<Room>(obj1) == CustomTransform.GetComponentInParent<Room>(obj2);
    }

    protected virtual void Start()
    {
    }

    public List<Character> CurrentCharacters
    {
        get
        {
            // Builds a new list on every read from the Character components under this room.
            return new List<Character>(GetComponentsInChildren<Character>());
        }
    }

    public bool IsFloor
    {
        get
        {
            return containingRoom == null;
        }
    }

    public void SetObjectsActive(bool active)
    {
        foreach (GameObject environment in activeWhileInside)
        {
            environment.SetActive(active);
        }
    }

    public float GetFloorHeight()
    {
        // A room's own marker comes first. Otherwise the outermost containing room's marker is
        // used, skipping any rooms in between, and 0 is returned when neither exists.
        if (floorHeightMarker != null)
            return floorHeightMarker.position.y;

        Room room = this;
        // For example, a crawlspace with no marker inside a floor whose marker is at y 3 returns
        // 3.
        while (room.containingRoom != null)
            room = room.containingRoom;

        if (room.floorHeightMarker != null)
            return room.floorHeightMarker.position.y;
        return 0;
    }
}
