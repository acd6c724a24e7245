/*
 * Lets a code block's action be set up: it holds a verb and an int parameter that is chosen either
 * by toggle buttons or by clamped increment and decrement buttons, and it writes them into a
 * CodeInstruction. Start picks a default toggle and clamps the starting value. OnParameterButton
 * sends each press to the toggle or the counter logic, then plays a click and shakes the camera.
 * FillInCodeInstruction is read by the puzzle once for each connected handle, so the verb and
 * parameter are shared by every instruction this box produces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace FlashbackFPP
{
	public class ActionBox : MonoBehaviour
	{
		[Header("Code Info")]
		public Verb verb;
        /// <summary>
        /// When this is off, parameterIntVal is never clamped or shown, and FillInCodeInstruction
        /// still copies its serialized value if no toggle is active.
        /// </summary>
        [SerializeField] private bool hasIntParameter;
        [ConditionalHide("hasIntParameter")]
        [SerializeField] private int incrementAmount = 1;
        [ConditionalHide("hasIntParameter")]
        [SerializeField] private int parameterIntVal;
        [ConditionalHide("hasIntParameter")]
        [SerializeField] private int minIntVal;
        [ConditionalHide("hasIntParameter")]
        [SerializeField] private int maxIntVal;
        [SerializeField] private SpriteRenderer paramPanel;
		[SerializeField] private TextMeshPro parameterText;

        [Header("Visual")]
        [SerializeField] private Color activeColor;
        [SerializeField] private Color inactiveColor;

        [Header("References")]
        [SerializeField] private List<ParameterButton> parameterButtons = new List<ParameterButton>();
        /// <summary>
        /// Stays null until a toggle is selected. After that its intValue replaces parameterIntVal
        /// in every instruction, even if the counter is changed later.
        /// </summary>
        private ParameterButton activeToggle;

        /// <summary>
        /// Builds a new list on each read from the current child components, so the caller may
        /// change it freely, but each read costs a scene search.
        /// </summary>
        public List<HandleInteractable> Handles
        {
            get 
            {
                return new List<HandleInteractable>(GetComponentsInChildren<HandleInteractable>());
            }
        }

        private void Start()
        {
            // Only a toggle in the first slot is selected by default. With increment or decrement
            // buttons first, activeToggle stays null and the int counter supplies the parameter.
            if (parameterButtons.Count > 0 && parameterButtons[0].buttonType == ParameterButton.Type.Toggle)
            {
                SetParameterButtonActive(parameterButtons[0]);
            }

            if (hasIntParameter)
            {
                // A change of zero still clamps the serialized start value into range, refreshes
                // the label and sets the panel colour. For example, a value of 9 with a range of 0
                // to 5 becomes 5.
                ChangeIntValue(0);
            }
        }

        /// <summary>
        /// The caller fills in the entity; this adds the verb and one int parameter. A selected
        /// toggle takes priority over the counter.
        /// </summary>
        public void FillInCodeInstruction(ref CodeInstruction instruction)
        {
            instruction.verb = verb;
            if (activeToggle != null)
            {
                instruction.intPrimative = activeToggle.intValue;
            }
            else
            {
                instruction.intPrimative = parameterIntVal;
            }
        }

        /// <summary>
        /// Every listed button is first reset to inactiveColor, so only the chosen toggle keeps
        /// activeColor.
        /// </summary>
        private void SetParameterButtonActive(ParameterButton button)
        {
            activeToggle = button;
            foreach (ParameterButton b in parameterButtons)
            {
                b.GetComponent<SpriteRenderer>().color = inactiveColor;
            }
            activeToggle.GetComponent<SpriteRenderer>().color = activeColor;
        }

        private void ChangeIntValue(int change)
        {
            // For example, with min -3, max 3, value 2 and a change of +2, the sum 4 is clamped to
            // 3 and "3" is shown.
            parameterIntVal = Mathf.Clamp(parameterIntVal + change, minIntVal, maxIntVal);
            SetParamText(parameterIntVal.ToString());

            if (paramPanel != null)
            {
                // A panel is tinted red only while the value is below zero. Zero and positive
                // values reset it to white.
                bool negativeVal = (parameterIntVal < 0);
                paramPanel.color = negativeVal ? TextColorUtil.RED_COLOR : Color.white;
            }

            // This check runs after every change, including the zero change in Start, so a
            // serialized start value of 666 triggers it at once.
            if (parameterIntVal == 666)
            {
                DoCrashEasterEgg();
            }
        }

        /// <summary>
        /// Grants the achievement, swaps the audio loop and sets Time.timeScale to 0. That freezes
        /// time-scaled updates until another script restores the scale.
        /// </summary>
        private void DoCrashEasterEgg()
        {
            AchievementHelper.CrashAchievement(Achievement.ACH_SUPERSECRET_5, 5);

            // paramPanel is checked for null here as in ChangeIntValue.
            if (paramPanel != null)
            {
                paramPanel.color = Color.red;
            }
            AudioController.Instance.ClearLoopMixing();
            AudioController.Instance.SetLoop("broken_hum");
            Time.timeScale = 0f;
        }

        private void SetParamText(string text)
        {
            if (parameterText != null)
            {
                parameterText.SetText(text);
            }
        }

        /// <summary>
        /// Toggle presses change only the selected toggle; increment and decrement move the counter
        /// by incrementAmount in either direction. The click sound and camera shake play for every
        /// button type.
        /// </summary>
        private void OnParameterButton(ParameterButton button)
        {
            switch (button.buttonType)
            {
                case ParameterButton.Type.Toggle:
                    SetParameterButtonActive(button);
                    break;
                case ParameterButton.Type.Increment:
                    ChangeIntValue(incrementAmount);
                    break;
                case ParameterButton.Type.Decrement:
                    ChangeIntValue(-incrementAmount);
                    break;
            }

            AudioController.Instance.PlaySound("FPP_Programming_UI_Click");
            FPPCodeCameraController.instance.ShakeCamera(0.015f, 0.05f, float.MaxValue, 0.1f);
        }
    }
}
