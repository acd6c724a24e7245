/*
 * A selectable battle-move button that rests below its layout position until shown. It greys out
 * when the current player unit cannot use its move, and it reports a chosen move to its parents.
 */
using UnityEngine;
using TMPro;

namespace FlashbackSorceress
{
	[RequireComponent(typeof(LerpPosition))]
	public class MoveInteractable : InteractableObject
	{
		public BattleMoveData moveData;
		[SerializeField]
		TextMeshPro text;
		[SerializeField]
		Color selectedColor;

		Vector2 originalPosition;
		Color originalColor;
		bool usable;

		/// <summary>
		/// Must run before Show, Hide or any cursor event, since they all move relative to the
		/// position recorded here. The LerpPosition target is synced so the button starts hidden
		/// 2.5 units down instead of animating there.
		/// </summary>
		public void Init()
		{
			originalPosition = transform.localPosition;
			originalColor = text.color;
			transform.localPosition = originalPosition + Vector2.down * 2.5f;
			GetComponent<LerpPosition>().LocalPosition = transform.localPosition;
		}

		public void SetData(BattleMoveData data)
		{
			moveData = data;
			if(data != null)
			{
				// Moves in the unit's mimicked list are shown in purple.
				bool mimic = BattleManager.instance.CurrentPlayerUnit.info.MimickedMoveNames.Contains(moveData.displayedName);
				string moveName = Localization.LocalizeText(moveData.displayedName, false);
				text.text = mimic ? TextColorUtil.ColorString(moveName, TextColorUtil.PURPLE_COLOR) : moveName;
				usable = BattleManager.instance.CurrentPlayerUnit.info.CanUseMove(data);
			}
			else
			{
				usable = false;
				text.text = string.Empty;
			}

			// Null data also counts as unusable, giving a gray, blank button.
			GetComponent<SpriteRenderer>().color = usable ? Color.white : Color.gray;
		}

		public void Show()
		{
			GetComponent<LerpPosition>().LocalPosition = originalPosition;
			SetEnabled(true);
			text.color = originalColor;
		}

		public void Hide()
		{
			SetEnabled(false);
			GetComponent<LerpPosition>().LocalPosition = originalPosition + Vector2.down * 2.5f;
		}

		public override void OnCursorSelectEnd()
		{
			if(usable)
			{
				SetEnabled(false);
				text.color = selectedColor;
				// Any ancestor component with an OnMoveSelected method receives this button; the
				// collider is already off, so the move cannot be picked twice.
				SendMessageUpwards("OnMoveSelected", this);
			}
		}

		public override void OnCursorEnter()
		{
			if(usable)
			{
				AudioController.Instance.PlaySoundAtLimitedFrequency("tap", 0.05f, CustomRandom.RandomBetween(0.9f, 1.1f), 0.2f, string.Empty);
				// Hovering nudges a usable button 0.25 units right; exit returns it.
				GetComponent<LerpPosition>().LocalPosition = originalPosition + Vector2.right * 0.25f;
				text.color = Color.white;
			}
		}

		public override void OnCursorExit(bool wasDragOff)
		{
			GetComponent<LerpPosition>().LocalPosition = originalPosition;
			text.color = originalColor;
		}

		public void SetEnabled(bool isEnabled)
		{
			GetComponent<BoxCollider2D>().enabled = isEnabled;
			enabled = isEnabled;//We don't want the cursor to try and recalculate the state either
		}
	}
}
