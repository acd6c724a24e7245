/*
 * One node in a power chain. A node with a slot is powered while any previous node is powered and
 * the slot holds an object; a node without a slot keeps whatever value is written to Powered from
 * outside. Each unpaused frame recomputes slotted nodes, and only a change of state plays a click
 * and relights the node's outgoing connectors.
 */
using UnityEngine;
using System.Collections.Generic;

public class CabinPoweredNode : MonoBehaviour {
	[SerializeField]
	private ObjectSlot slot;

	[SerializeField]
	private List<CabinPoweredNode> previousNodes = new List<CabinPoweredNode>();

	[SerializeField]
	private List<CabinPoweredConnector> connectors = new List<CabinPoweredConnector>();

	[SerializeField]
	private List<CabinPoweredConnector> altRouteConnectors = new List<CabinPoweredConnector>();

	private bool wasPowered;
	private bool isPowered;
	public bool Powered {
		get { return isPowered; }
		set {
			isPowered = value;
		}
	}

	void Update () {
		if (InGameOptions.Paused) {
			return;
		}

		if (slot != null) {
			isPowered = IsPowered ();
			if ((!wasPowered && isPowered) || (wasPowered && !isPowered)) {
				SetPoweredOn (isPowered);
			}
		}
		wasPowered = isPowered;
	}

	private bool IsPowered() {
		return previousNodes.Exists (x => x.Powered) && slot.currentObject != null;
	}

	private void SetPoweredOn(bool on) {
		string sound = "FPP_Programming_UI_Click" + (on ? string.Empty : "ALT");
		AudioController.Instance.PlaySoundAtLimitedFrequency (sound, 0.2f, 1f, 1f, string.Empty);

		// All connectors are cleared first, so switching between routes leaves no stale light.
		foreach (CabinPoweredConnector c in connectors) {
			c.SetPowered (false);
		}
		foreach (CabinPoweredConnector c in altRouteConnectors) {
			c.SetPowered (false);
		}

		// Example: with previousNodes [A, B], A off and B on, the alternate route lights, because
		// only the first previous node selects the main connectors.
		List <CabinPoweredConnector> connectorsToSet = previousNodes.Count > 0 && previousNodes [0].Powered ? connectors : altRouteConnectors;

		foreach (CabinPoweredConnector c in connectorsToSet) {
			c.SetPowered (on);
		}
	}
}
