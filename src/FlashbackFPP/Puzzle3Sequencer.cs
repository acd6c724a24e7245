/*
 * Forces the first goomba to die when the midpoint is reached, and does nothing if no goomba is
 * assigned.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class Puzzle3Sequencer : CodePuzzleSequencer
    {
        [Header("Puzzle 3")]
        [SerializeField]
        private FlashbackPlatformer.Enemy firstGoomba;

        public void MidPointReached()
        {
            if (firstGoomba != null)
            {
                firstGoomba.ForceDie();
            }
        }
    }
}
