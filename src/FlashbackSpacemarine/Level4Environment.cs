/*
 * Runs a level's alarms. SetAlarmsOn starts the alarm animations, and Update then pulses the
 * camera light between two colors while the game isn't paused.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class Level4Environment : MonoBehaviour
    {
        public static Level4Environment instance;

        [SerializeField]
        private Color camColor1;
        [SerializeField]
        private Color camColor2;

        [SerializeField]
        private Light cameraLight;

        [SerializeField]
        private List<Animation> alarms;

        private bool alarmsOn;

        private void Awake()
        {
            instance = this;
        }       

        public void SetAlarmsOn(bool on)
        {
            alarmsOn = on;

            foreach (var alarm in alarms)
            {
                // Passing false starts nothing and only stops the pulse, leaving running
                // animations and the light's last color as they are.
                if (on)
                {
                    alarm.Play();
                }
            }
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            if (alarmsOn)
            {
                // |sin(6.5 t)| repeats every π/6.5 ≈ 0.48 s, so the light goes from camColor1 to
                // camColor2 and back about twice a second.
                cameraLight.color = Color.Lerp(camColor1, camColor2, Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 6.5f)));
            }
        }
    }
}
