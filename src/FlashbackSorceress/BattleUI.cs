/*
 * Holds references to the battle HUD and sets a static instance in Awake so units can reach the
 * panels. Each frame while not paused, it hides every unit's target marker. It then re-shows the
 * marker only on the hovered unit, and only when the player is targeting and that unit is a
 * living, valid target for the current move. The target mask animator and the optional cursor fade
 * and scale follow the same targeting flag.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public class BattleUI : MonoBehaviour {
		public static BattleUI instance;
		public UnitPanel playerUI;
		public UnitPanel enemyUI;
		public Animator targetMask;
		public ItemPanelInteractable itemPanel;
		public GameObject targetCursor;
		public LevelUpPanel levelUpPanel;

		void Awake () {
			instance = this;
		}

		public void ActivateEnchantment(EnchantmentType type) {
			// If the player has no panel for this enchantment type, nothing is shown.
			EnchantmentPanel panel = playerUI.enchantmentPanels.Find(x => x.Data.type == type);
			if(panel != null) {
				panel.ShowActivation();
			}
		}

		void HandleTargetUI() {
			// Clearing every marker first means at most one marker, the hovered one, is lit in any
			// frame.
			foreach (BattleUnit unit in BattleManager.instance.AllUnits) {
				unit.ShowTargetUI(false);
			}
			if (BattleManager.instance.PlayerTargetting) { 
				InteractableObject interactable = Cursor.instance.CurrentInteractable;
				if (interactable != null) {
					BattleUnit battleUnit = interactable.GetComponent<BattleUnit>();
					if(battleUnit != null && battleUnit.ValidTarget()) {
						battleUnit.ShowTargetUI(!battleUnit.info.Dead);
					}
				}
			}
			bool isTargeting = BattleManager.instance.PlayerTargetting;
			targetMask.SetBool("active", isTargeting);
			if(targetCursor != null) {
				targetCursor.GetComponent<LerpAlpha>().intendedAlpha = isTargeting ? 1f : 0f;
				targetCursor.GetComponent<LerpScale>().Scale = isTargeting ? Vector2.one : Vector2.zero;
			}
		}

		void Update () {
			if (InGameOptions.Paused) {
				return;
			}

			HandleTargetUI();
		}
	}
}
