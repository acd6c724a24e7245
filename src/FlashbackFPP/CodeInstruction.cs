/*
 * Serializable instruction: entity, verb and typed arguments, of which battle moves read only
 * intPrimative.
 */
using System;
using UnityEngine;

namespace FlashbackFPP
{
	[Serializable]
	public class CodeInstruction
	{
		public CodeEntity entity;
		public Verb verb;
		public int intPrimative;
		public float floatPrimative;
		public string stringPrimative;
	}
}
