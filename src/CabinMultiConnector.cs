/*
 * Lights this connector whenever at least one of its connected nodes reports power, rechecking
 * every unpaused frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CabinMultiConnector : CabinPoweredConnector {
	[SerializeField]
	private List<CabinPoweredNode> connectedNodes = new List<CabinPoweredNode>();

	void Update () {
		if (InGameOptions.Paused) {
			return;
		}

		if(connectedNodes.Exists(x=>x.Powered==true)){
			SetPowered(true);
		} else {
			SetPowered(false);
		}
	}
}
