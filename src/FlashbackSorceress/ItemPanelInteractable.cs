/*
 * Drives the slide-out item panel. It fills the inventory slots from saved data, shows the hovered
 * item's description, and slides between its original and secondary positions as the cursor enters
 * and leaves. In the overworld it also switches the cursor's screen camera while open. When a
 * confirmation panel is assigned, cursor events only record the wanted state in showUI, and Update
 * applies it once that panel has been closed for a second.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace FlashbackSorceress
{
	public class ItemPanelInteractable : InteractableObject
	{
		[HideInInspector]
		public bool hideOnCursorEnter;
		bool locked;

		[SerializeField]
		List<InventorySlotInteractable> slots;
		[SerializeField]
		GameObject descriptionPanel;
		[SerializeField]
		TextMeshPro descriptionText;

		[Header("Overworld UI References")]
		[SerializeField]
		Cursor collisionCursor;
		[SerializeField]
		Camera mainCam;
		[SerializeField]
		Camera UICam;
		[SerializeField]
		UIConfirmationPanel confirmationPanel;
		[SerializeField]
		TextMeshPro goldText;
		[SerializeField]
		TextMeshPro otherGoldText;

		bool showUI;
		float confirmationTimeOut;

		public bool IsEnabled => GetComponent<BoxCollider2D>().enabled;

		void Start()
		{
			// No battle manager means the overworld: unit panels and slots are refreshed through
			// ItemUseManager, and the panel is active only once the tutorial flag is set. In
			// battle it is hidden once the spacemarine flashback has started.
			if(BattleManager.instance == null)
			{
				ItemUseManager.instance.UpdateItemsOverworld();
				gameObject.SetActive(GameData.SorceressData.HasFlag("TutorialComplete"));
			}
			else
			{
				if(GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted))
				{
					gameObject.SetActive(false);
				}
				else
				{
					SetSavedItemsInSlots();
				}
			}
		}

		void Update()
		{
			if(InGameOptions.Paused)
			{
				return;
			}

			for(int i = 0; i < slots.Count; i++)
			{
				InventorySlotInteractable slot = slots[i];
				if(Cursor.instance.IsHoveringOver(slot))
				{
					if(slot.item != null)
					{
						descriptionPanel.SetActive(true);
						descriptionText.text = slot.item.GetDescription();
						// Items that work only in battle get a red warning appended when hovered
						// outside battle.
						if(BattleManager.instance == null && !slot.item.usableInWorld && slot.item.usableInBattle)
						{
							descriptionText.text += TextColorUtil.ColorString(" " + Localization.LocalizeText("Only usable in battle!", false),TextColorUtil.RED_COLOR);
						}
					}
					else
					{
						descriptionPanel.SetActive(false);
					}
				}
			}

			// While the confirmation panel is open the timer is held at 1; after it closes, showUI
			// is applied every frame once a second has passed.
			if(confirmationPanel != null && !confirmationPanel.isActiveAndEnabled)
			{
				confirmationTimeOut -= Time.deltaTime;
				if(confirmationTimeOut < 0)
				{
					SetShown(showUI);
				}
			}
			else
			{
				confirmationTimeOut = 1;
			}

			if(BattleManager.instance == null && DialogueHandler.instance.interactionOccurring)
			{
				SetShown(false);
			}
		}

		public void SetSavedItemsInSlots()
		{
			if(goldText != null)
			{
				goldText.text = GameData.SorceressData.gold.ToString();
			}
			if(otherGoldText != null)
			{
				otherGoldText.text = goldText.text;
			}

			var inventory = GameData.SorceressData.Inventory;
			for(int i = 0; i < slots.Count; i++)
			{
				// Slots past the end of the inventory are cleared.
				if(inventory.Count > i)
				{
					slots[i].SetItem(inventory[i]);
				}
				else
				{
					slots[i].SetItem(null);
				}
			}
		}

		public override void OnCursorEnter()
		{
			// This is a one-shot request: the next cursor entry slides the panel away, disables
			// its collider and locks it, instead of opening it.
			if(hideOnCursorEnter)
			{
				HideButton();
				SetEnabled(false);
				SetLocked(true);
				hideOnCursorEnter = false;
			}
			else
			{
				if(confirmationPanel == null)
				{
					SetShown(true);
				}
				else
				{
					showUI = true;
				}
			}
		}

		public override void OnCursorExit(bool wasDragOff)
		{
			if(confirmationPanel == null)
			{
				SetShown(false);
			}
			else
			{
				showUI = false;
			}
			descriptionPanel.SetActive(false);
		}

		public void ShowButton()
		{
			if(!locked)
			{
				GetComponent<SecondaryPosition>().GoToOriginalPosition(false);
			}
		}

		public void HideButton()
		{
			// Targets a point four units left of the current local position.
			GetComponent<LerpPosition>().LocalPosition = new Vector2(transform.localPosition.x - 4, transform.localPosition.y);
		}

		public void SetLocked(bool locked)
		{
			this.locked = locked;
		}

		public void SetEnabled(bool enabled)
		{
			// While locked, the collider stays off whatever is passed.
			GetComponent<BoxCollider2D>().enabled = enabled && !locked;
		}

		public void ForceClose()
		{
			SetShown(false);
			SetEnabled(false);
			SetLocked(true);
		}

		private void OnItemUsed()
		{
			if(BattleManager.instance)
			{
				SetShown(false);
				SetEnabled(false);
			}
		}

		void SetShown(bool shown)
		{
			if(shown && !locked)
			{
				GetComponent<SecondaryPosition>().GoToSecondaryPosition(false);
			}
			else
			{
				// Zeroing the timer lets Update reapply showUI on the next frame if no
				// confirmation panel is open.
				confirmationTimeOut = 0;
				if(confirmationPanel != null && confirmationPanel.isActiveAndEnabled)
				{
					confirmationPanel.gameObject.SetActive(false);
				}
				GetComponent<SecondaryPosition>().GoToOriginalPosition(false);
			}

			if(BattleManager.instance == null)
			{
				collisionCursor.screenCamera = shown ? UICam : mainCam;
			}
		}
	}
}
