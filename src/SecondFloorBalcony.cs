/*
 * On entering the balcony room, sends the elevator to floor 2 unless a non-protagonist character
 * came up from below. It then powers the elevator and enables the parallax backgrounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SecondFloorBalcony : Room
{
    [Header("Second Floor Balcony")]
    [SerializeField]
    private ElevatorCarriage elevator;
    [SerializeField]
    private Transform carriageStopVolume;

    [SerializeField]
    private List<ParallaxMovement> backgrounds = new List<ParallaxMovement>();

    public override void OnEnter()
    {
        Character currentCharacter = CharacterSelector.instance.currentCharacter;

        bool floorBelow = currentCharacter.transform.position.y < transform.position.y;
        bool fppMoving = currentCharacter.type == Character.Type.FirstPersonProtagonist;

        // Example: a character whose y is below this room's y leaves the carriage where it is,
        // unless it is the first-person protagonist.
        if (!floorBelow || fppMoving)
        {
            elevator.GoToFloor(2);
        }

        if (fppMoving)
        {
            carriageStopVolume.position = new Vector2(0, carriageStopVolume.position.y);
        }

        elevator.SendMessage("SetPoweredOn", true);

        foreach (ParallaxMovement background in backgrounds)
            background.enabled = true;
    }
}
