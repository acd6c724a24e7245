/*
 * Each frame tints a sprite with litColor while the watched slot holds a completed block,
 * otherwise with the colour it had at Start.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class CodeSlotLight : MonoBehaviour
	{
		[SerializeField] CodeSlot slotToCheck;

		[SerializeField] Color litColor;
		Color defaultColor;

		[SerializeField]SpriteRenderer toColor;

		void Start()
		{
			defaultColor = toColor.color;
		}

		void Update()
		{
			if (InGameOptions.Paused)
				return;

			SetColorLit(slotToCheck.Block != null && slotToCheck.Block.Completed);
		}

		void SetColorLit(bool lit)
		{
			toColor.color = lit ? litColor : defaultColor;
		}
	}
}
