/*
 * Fires a list of AI slots on a timer, one per tick in round-robin order, as if their buttons were
 * pressed, and raises SlotActivated each time. The TimedBehaviour timer stops while the game panel
 * is paused. It also stops while any active AI slot is empty or holds an incomplete block. The
 * countdown text and sprite animation follow that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FlashbackSorceress;

namespace FlashbackFPP
{
	public class CodeSlotAI : TimedBehaviour
	{
		/// <summary>
		/// Triggers when a slot is used by the AI
		/// </summary>
		public event Action<CodeSlot> SlotActivated;

		protected override bool Paused { get { return GamePanel.instance.Paused || !AllActiveSlotsCompleted(); } }

		[Header("AI")][SerializeField] List<CodeSlot> aiSlots = new List<CodeSlot>();
		[SerializeField] TextMesh timerText;

		int slotIndex;

		void Update()
		{
			if (InGameOptions.Paused)
				return;

			GetComponent<AnimatingSprite>().enabled = !Paused;
			// Whole seconds left, rounded up: frequency 3 with timer 1.2 shows 2.
			timerText.text = Mathf.CeilToInt(originalFrequency-timer).ToString();
		}

		protected override void OnTimerReached()
		{
			NextSlot();
		}

		void NextSlot()
		{
			List<CodeSlot> activeSlots = GetActiveSlots();
			if (activeSlots.Count > 0)
			{
				// Pulls the index back when slots were deactivated: index 3 with two active slots
				// becomes 1.
				if (slotIndex > activeSlots.Count -1 )
				{
					slotIndex = activeSlots.Count - 1;
				}
				ActivateSlot(activeSlots[slotIndex]);
				slotIndex = CustomMath.IncrementAround(slotIndex, activeSlots);
			}
		}

		void ActivateSlot(CodeSlot slot)
		{
			InputListener.instance.OnSlotButtonActivated(slot);
			slot.PlayActivatedAnimation();
			StartCoroutine(FlashSprite());

			if (SlotActivated != null)
			{
				SlotActivated(slot);
			}
		}

		bool AllActiveSlotsCompleted()
		{
			// True when there are no active slots, since Exists then finds nothing.
			return !GetActiveSlots().Exists(x => x.Block == null || !x.Block.Completed);

		}

		List<CodeSlot> GetActiveSlots()
		{
			List<CodeSlot> activeSlots = new List<CodeSlot>();
			foreach (CodeSlot slot in aiSlots)
			{
				if (slot.gameObject.activeInHierarchy)
				{
					activeSlots.Add(slot);
				}
			}
			return activeSlots;
		}

		IEnumerator FlashSprite()
		{
			GetComponent<SpriteRenderer>().color = TextColorUtil.LIGHTGREEN_COLOR;
			yield return new WaitForSeconds(0.2f);
			GetComponent<SpriteRenderer>().color = Color.white;
		}
	}
}
