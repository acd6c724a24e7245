/*
 * Shows one unit's name, level, health, mana, experience and portrait in a battle panel, and
 * slides its move buttons in and out for move selection. ShowUnit sets the displayed unit, and
 * Update refreshes it each frame until the unit dies in battle, when the panel hides.
 * StartSelection fills the buttons and slides them in one after another, and EndSelection slides
 * them out in reverse. The description panel follows the hovered move or, once one is chosen, the
 * selected one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace FlashbackSorceress
{
	public class UnitPanel : MonoBehaviour
	{
		#region Varaibles
		[Header("Unit Info")]
		[SerializeField] private TextMeshPro nameText;
		[SerializeField] private TextMeshPro levelText;
		[SerializeField] private LayeredHealthBar healthBar;
		[SerializeField] private LayeredHealthBar manaBar;
		[SerializeField] private TextMeshPro healthText;
		[SerializeField] private LayeredHealthBar expBar;
		[SerializeField] private TextMeshPro manaText;
		[SerializeField] private GameObject manaDisabledEffect;
		[SerializeField] private Transform portraitParent;
		[SerializeField] private GameObject descriptionPanel;
		[SerializeField] private TextMeshPro descriptionText;

		/// <summary>
		/// Unit being displayed; null means nothing is shown, and Update skips the bars.
		/// </summary>
		private UnitInfo currentUnitInfo;
		/// <summary>
		/// Chosen move button; while it is set, hovering no longer changes the description.
		/// </summary>
		protected MoveInteractable selectedMove;

		[Header("Move Selection")]
		[SerializeField] protected List<MoveInteractable> moveButtons = new List<MoveInteractable>();
		
		[Header("Enchantments")]
		public List<EnchantmentPanel> enchantmentPanels = new List<EnchantmentPanel>();
		#endregion

		#region Unity Defaults
		private void Start()
		{
			SecondaryPosition secondaryPosition = GetComponent<SecondaryPosition>();
			if (secondaryPosition != null)
			{
				secondaryPosition.GoToSecondaryPosition(true);
			}
			
			foreach (MoveInteractable moveButton in moveButtons)
			{
				moveButton.Init();
			}

			InitializeEnchantmentPanels();
		}
		protected virtual void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			if (currentUnitInfo != null)
			{
				UpdateBars();
				nameText.text = currentUnitInfo.LocalizedName;
				if (levelText != null)
				{
					levelText.text = string.Format(Localization.LocalizeText("Lvl {0}", false), currentUnitInfo.Level);
				}

				// Clearing currentUnitInfo before Hide means this runs once per death, not every
				// frame.
				if (currentUnitInfo.Dead && BattleManager.instance != null)
				{
					currentUnitInfo = null;
					Hide();
				}
			}

			//move description code
			if (descriptionPanel != null)
			{
				Transform pointer = descriptionPanel.transform.Find("pointer");

				if (selectedMove == null)
				{
					// Only the first hovered button that has move data is described; with none
					// hovered, the panel is hidden.
					bool active = false;
					foreach (MoveInteractable move in moveButtons)
					{
						if (Cursor.instance.IsHoveringOver(move) && move.moveData != null)
						{
							active = true;
							UpdateMoveDescription(move);
							break;
						}
					}
					descriptionPanel.SetActive(active);
				}
				else
				{
					// With a move chosen, the pointer keeps its x and tracks the selected button's
					// y.
					pointer.position = new Vector2(pointer.transform.position.x, selectedMove.transform.position.y);
				}
			}
		}
		#endregion

		#region Public Functions
		public void ShowUnit(UnitInfo unit)
		{
			SecondaryPosition secondaryPosition = GetComponent<SecondaryPosition>();
			if (secondaryPosition != null)
			{
				// Switching to a different unit sends the panel to its secondary position before
				// returning it, so it slides in again; showing the same unit only returns it.
				if (currentUnitInfo != unit)
				{
					GetComponent<SecondaryPosition>().GoToSecondaryPosition(true);
				}
				GetComponent<SecondaryPosition>().GoToOriginalPosition();
			}
			currentUnitInfo = unit;
			// Ammo users get a gray top layer, while other units keep whatever color the bar
			// already has.
			if (unit.usesAmmo)
			{
				SetManaBarColor(TextColorUtil.GRAY_COLOR);
			}
			UpdateBars(true);
			UpdatePortrait();
		}
		public void SetManaBarColor(Color c)
		{
			manaBar.TopLayer.color = c;
		}
		public void Hide()
		{
			GetComponent<SecondaryPosition>().GoToSecondaryPosition(false);
		}
		public void StartSelection(List<BattleMoveData> moves, bool allowClicks = true)
		{
			selectedMove = null;
			AssignMoveData(moves);
			StartCoroutine(ShowMoves(true, 0.15f, allowClicks));
		}
		public void EndSelection()
		{
			StartCoroutine(ShowMoves(false, 0.1f));
		}
		public void UpdateBars(bool immediate = false)
		{
			if (currentUnitInfo != null)
			{
				// Max with 0.01 keeps a zero maximum from dividing by zero: 0 of 0 gives 0, while
				// 30 of 120 fills a quarter.
				float health = Mathf.Clamp((float)currentUnitInfo.currentHealth / Mathf.Max((float)currentUnitInfo.maxHealth, 0.01f), 0, 1);
				healthText.text = currentUnitInfo.currentHealth + "/" + currentUnitInfo.maxHealth;
				healthBar.SetFilled(health, immediate);
				// With mana disabled, both numbers are set to the same constant, so the bar reads
				// full and the text shows that value twice.
				float curMana = currentUnitInfo.manaDisabled ? 10101f : currentUnitInfo.currentMana;
				float maxMana = currentUnitInfo.manaDisabled ? 10101f : currentUnitInfo.maxMana;
				float mana = Mathf.Clamp(curMana / Mathf.Max(maxMana, 0.01f), 0, 1);
				manaText.text = curMana + "/" + maxMana;
				manaBar.SetFilled(mana, immediate);
				if (manaDisabledEffect != null)
				{
					manaDisabledEffect.SetActive(currentUnitInfo.manaDisabled);
				}
				if (expBar != null)
				{
					expBar.SetFilled(currentUnitInfo.NextLevelProgress, true);
				}
			}
		}
		#endregion

		#region Protected Functions
		protected void ClearSelectedMove()
		{
			selectedMove = null;
			foreach (MoveInteractable move in moveButtons)
			{
				move.Show();
			}
			BattleManager.instance.CurrentPlayerUnit.currentMove = null;
		}
		/// <summary>
		/// Buttons past the end of moves are not given new data and keep what they had.
		/// </summary>
		protected virtual void AssignMoveData(List<BattleMoveData> moves)
		{
			for (int i = 0; i < moveButtons.Count; i++)
			{
				if (i < moves.Count)
				{
					moveButtons[i].SetData(moves[i]);
				}
			}
		}
		#endregion

		#region Private Functions
		private void InitializeEnchantmentPanels()
		{
			foreach (EnchantmentData data in GameData.SorceressData.Enchantments)
			{
				// IndexOf returns the first matching position, so panel N shows the N-th
				// enchantment, and entries past the panel count are not shown.
				int index = GameData.SorceressData.Enchantments.IndexOf(data);
				if (index < enchantmentPanels.Count)
				{
					enchantmentPanels[index].ShowEnchantment(data);
				}
			}
		}
		private void UpdatePortrait()
		{
			Transform portraitParent = this.portraitParent;
			// Enables only the child named Portrait_ followed by the unit's displayedName and
			// portraitIdSuffix, for example Portrait_Sorceress when the suffix is empty, and
			// disables the rest.
			foreach (Transform t in portraitParent.GetComponentInChildren<Transform>(true))
			{
				if (t != portraitParent)
				{
					if (t.name != "Portrait_" + currentUnitInfo.displayedName + currentUnitInfo.portraitIdSuffix)
					{
						t.gameObject.SetActive(false);
					}
					else
					{
						t.gameObject.SetActive(true);
					}
				}
			}
		}
		private void UpdateMoveDescription(MoveInteractable button)
		{
			if (descriptionPanel != null)
			{
				Transform pointer = descriptionPanel.transform.Find("pointer");
				pointer.position = new Vector2(pointer.transform.position.x, button.transform.position.y);

				descriptionText.text = button.moveData.GetDescription(BattleManager.instance.CurrentPlayerUnit);
			}
		}
		private void OnMoveSelected(MoveInteractable move)
		{
			// Once a move is chosen, another is accepted only while the current player unit is
			// choosing targets.
			if (selectedMove != null && !BattleManager.instance.CurrentPlayerUnit.ChoosingTargets)
			{
				return;
			}

			foreach (MoveInteractable button in moveButtons)
			{
				if (button != move)
				{
					button.Show();
				}
			}
			selectedMove = move;
			BattleManager.instance.CurrentPlayerUnit.OnMoveSelected(move.moveData);
			UpdateMoveDescription(move);
		}
		private IEnumerator ShowMoves(bool show, float waitBetweenTime, bool allowClicks = true)
		{
			// When hiding, the selected move is shown again first, with a 0.25 s pause before the
			// others slide.
			if (!show && selectedMove != null)
			{
				selectedMove.Show();
				yield return new WaitForSeconds(0.25f);
			}

			List<MoveInteractable> slidingMoveButtons = new List<MoveInteractable>(moveButtons);
			if (!show)
			{
				// Hiding walks the buttons in reverse, so the last one shown is the first to go.
				slidingMoveButtons.Reverse();
			}

			foreach (MoveInteractable button in slidingMoveButtons)
			{
				if (show)
				{
					button.Show();
					if (!allowClicks)
					{
						button.SetEnabled(false);
					}
				}
				else
				{
					button.Hide();
				}
				yield return new WaitForSeconds(waitBetweenTime);
			}

			if (!show)
			{
				selectedMove = null;
			}
		}
		#endregion
	}
}
