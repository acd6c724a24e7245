/*
 * Plain data for one boss phase: where the midriff sits and whether it is flipped, a list of
 * spaces to clear, and optional extra spawns, each given by prefab name, coordinates and facing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class VurmPhasePositions
	{
		/// Any info on where particular pathways are should go here.
		public Vector2 midriffPosition;
		public bool flipMidriff;

		public List<Vector2> clearSpaces = new List<Vector2>();

		public List<AddSpawn> addSpawns = new List<AddSpawn>();

		/// <summary>
		/// Leaves addSpawns as the empty list from its initializer.
		/// </summary>
		public VurmPhasePositions(Vector2 midriffPosition, bool flipMidriff, List<Vector2> clearSpaces)
		{
			this.midriffPosition = midriffPosition;
			this.flipMidriff = flipMidriff;
			// The given list replaces the initializer, so a null argument leaves the field null.
			this.clearSpaces = clearSpaces;
		}

		public VurmPhasePositions(Vector2 midriffPosition, bool flipMidriff, List<Vector2> clearSpaces, List<AddSpawn> addSpawns)
		{
			this.midriffPosition = midriffPosition;
			this.flipMidriff = flipMidriff;
			this.clearSpaces = clearSpaces;
			this.addSpawns = addSpawns;
		}

		public class AddSpawn
		{
			public string prefabName;
			public Vector2 coords;
			public Facing facing;

			public AddSpawn(string prefabName, Vector2 coords, Facing facing)
			{
				this.prefabName = prefabName;
				this.coords = coords;
				this.facing = facing;
			}
		}
	}
}
