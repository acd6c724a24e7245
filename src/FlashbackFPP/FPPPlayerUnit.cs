/*
 * Player battle unit whose empty Start override keeps the base Start from running.
 */
using UnityEngine;
using FlashbackSorceress;

namespace FlashbackFPP
{
	public class FPPPlayerUnit : PlayerBattleUnit
	{
		protected override void Start()
		{
		}
	}
}
