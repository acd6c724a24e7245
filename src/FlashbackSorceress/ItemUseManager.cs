/*
 * Applies item effects and refreshes the overworld unit panels. In battle, an item's triggered
 * move is handed to the current player unit. In the overworld, the move's mana gain or healing is
 * applied directly to every party member.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	public class ItemUseManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so the most recently awakened instance wins.
		/// </summary>
		public static ItemUseManager instance;
		[Header("Overworld")]
		[SerializeField]
		UnitPanel overworldUnitPanel;
		[SerializeField]
		UnitPanel overworldLazarusPanel;

		void Awake()
		{
			instance = this;
		}

		public void UpdateItemsOverworld()
		{
			UpdateUnitPanels();
			GetComponent<ItemPanelInteractable>().SetSavedItemsInSlots();
		}

		#region usage
		/// <summary>
		/// Returns true only when an effect was queued or applied.
		/// </summary>
		public bool UseItem(ItemData item, UnitInfo user)
		{
			if(item.usableInBattle && BattleManager.instance != null)
			{
				if(item.triggeredMove != null)
				{
					BattleManager.instance.CurrentPlayerUnit.OnMoveSelected(item.triggeredMove);
					BattleManager.instance.CurrentPlayerUnit.SetItemSprite(item.sprite);

					if(!string.IsNullOrEmpty(item.useSoundId))
					{
						AudioController.Instance.PlaySound(item.useSoundId);
					}
					return true;
				}
			}
			else if(item.usableInWorld)
			{
				// Reached when not in battle, or in battle for an item not marked usable in
				// battle.
				System.Action gainStat = null;
				if(item.triggeredMove.BaseManaGain > 0)
				{
					gainStat = () =>
					{
						foreach(var unit in GameData.SorceressData.partyData)
						{
							unit.GainMana(item.triggeredMove.ManaGain);
						}
					};
				}
				// If a move has both mana gain and healing, this assignment replaces the mana
				// action, so only healing is applied.
				if(item.triggeredMove.BaseHealing > 0)
				{
					gainStat = () =>
					{
						foreach(var unit in GameData.SorceressData.partyData)
						{
							unit.GainHealth(item.triggeredMove.Healing);
						}
					};
				}
				if(gainStat != null)
				{
					gainStat();
					if(!string.IsNullOrEmpty(item.useSoundId))
					{
						AudioController.Instance.PlaySound(item.useSoundId);
					}

					return true;
				}
			}

			return false;
		}

		#endregion

		#region overworld
		void UpdateUnitPanels()
		{
			// Party slot 0 is always shown; slot 1 is shown only once Lazarus is unlocked.
			overworldUnitPanel.ShowUnit(GameData.SorceressData.partyData[0]);
			if(GameData.SorceressData.LazarusUnlocked)
			{
				overworldLazarusPanel.gameObject.SetActive(true);
				overworldLazarusPanel.ShowUnit(GameData.SorceressData.partyData[1]);
			}
			else
			{
				overworldLazarusPanel.gameObject.SetActive(false);
			}
		}

		IEnumerator OverworldShowStatusChange(System.Action statusChange)
		{
			UpdateUnitPanels();

			// Panels appear first, the change lands a second later, and the panel hides two
			// seconds after that.
			yield return new WaitForSeconds(1);
			statusChange();

			yield return new WaitForSeconds(2);

			overworldUnitPanel.Hide();
		}

		#endregion
	}
}
