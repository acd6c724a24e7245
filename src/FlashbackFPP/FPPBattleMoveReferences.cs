/*
 * Holds the animation prefabs BattleCodeSlot assigns to moves, one per verb.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class FPPBattleMoveReferences : MonoBehaviour 
	{
        public GameObject fireMissileAnim;
        public GameObject fireStormAnim;
        public GameObject healthGainAnim;
        public GameObject manaGainAnim;
        public GameObject critBoostAnim;
	}
}
