/*
 * Enumerations in the FlashbackFPP namespace for input phases, mapped buttons and tarot cards.
 */
using UnityEngine;

namespace FlashbackFPP {
	public enum InputType {
		Down,
		Hold,
		Up
	}

	public enum MappedButton {
		Confirm,
		MoveLeft,
		MoveRight,
		EnterDoor,
		MoveDown,
		AI
	}

	public enum TarotCard {
		Catarina,
		FPP,
		Butler,
		Sado,
		Inn
	}
}
