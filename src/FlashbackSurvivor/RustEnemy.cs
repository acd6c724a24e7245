/*
 * Hits never reach the base handling; each one is reported to the forest scene sequencer instead.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class RustEnemy : EnemyUnit
	{
		public override void TakeHit(Unit attacker, int damage, int pushback)
		{
            ForestScene2Sequencer scene = SceneSequencer.instance as ForestScene2Sequencer;
            scene.OnSurvivorHit();
		}
	}
}
