/*
 * The status effects for the survivor chapter: drone targeted or drone possessed.
 */
using UnityEngine;

namespace FlashbackSurvivor {
	public enum StatusEffect {
		DroneTargeted,
		DronePossessed
	}
}
