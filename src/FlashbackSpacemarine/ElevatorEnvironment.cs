/*
 * Controls an elevator's doors, floor indicator lights and travel camera animation. Doors are
 * indexed by casting a Facing value, and openDoors tracks which ones are open. MoveFromFloor
 * closes just those doors, then starts the camera animation after one second. StopAtFloor stops
 * that animation and lights the arrival floor.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class ElevatorEnvironment : MonoBehaviour
    {
        public static ElevatorEnvironment instance;

        [SerializeField]
        private List<Animation> doors;

        [SerializeField]
        private List<SpriteRenderer> floorLights;

        [SerializeField]
        private List<Sprite> floorSpritesOn;

        [SerializeField]
        private List<Sprite> floorSpritesOff;

        private List<Animation> openDoors = new List<Animation>();

        private void Awake()
        {
            instance = this;

            // The door at index 3 starts out counted as open, so the list must hold at least four
            // doors.
            openDoors.Add(doors[3]);
        }

        public void CloseDoorsImmediate()
        {
            openDoors.Clear();

            foreach (var d in doors)
            {
                d.Play("elevator_doors_close");
                // Jumping to normalized time 1 snaps each door to the end of the close clip
                // instead of animating it.
                d["elevator_doors_close"].normalizedTime = 1.0f;
            }
        }

        public void StopAtFloor(int floor)
        {
            AudioController.Instance.PlaySound("FPP_OS_Startup");

            TurnOffLights();
            TurnOnLight(floor);

            SpacemarineCameraController.instance.GetComponent<Animation>().Stop();
        }

        public void OpenDoor(Facing door)
        {
            var theDoor = doors[(int)door];

            theDoor.Play("elevator_doors_open");

            if (!openDoors.Contains(theDoor))
            {
                openDoors.Add(theDoor);
            }
        }

        public void CloseDoor(Facing door)
        {
            var theDoor = doors[(int)door];

            theDoor.Play("elevator_doors_close");

            if (openDoors.Contains(theDoor))
            {
                openDoors.Remove(theDoor);
            }
        }

        public void TurnOnLight(int floor)
        {
            // floorLights, floorSpritesOn and floorSpritesOff are parallel lists indexed by floor
            // number.
            floorLights[floor].sprite = floorSpritesOn[floor];
        }

        public void MoveFromFloor()
        {
            foreach (var d in openDoors)
            {
                d.Play("elevator_doors_close");
            }

            openDoors.Clear();

            // The doors close first; the lights turning off and the camera animation wait one
            // second.
            CustomCoroutine.WaitThenExecute(1f, StartElevatorMovement);
        }

        public void TurnOffLights()
        {
            for (int i = 0; i < floorLights.Count; i++)
            {
                floorLights[i].sprite = floorSpritesOff[i];
            }
        }

        private void StartElevatorMovement()
        {
            TurnOffLights();
            SpacemarineCameraController.instance.GetComponent<Animation>().Play();
        }
    }
}
