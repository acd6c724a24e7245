/*
 * Lets the overlap effect fire only against characters, and never for the unit currently taking
 * its turn.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SurvivorOverlapEffect : CharacterOverlapEffect
    {
        protected override bool DoOverlapEffect(Collider2D other)
        {
            bool active = UnitManager.instance.activeUnit == GetComponent<Unit>();
            return !active && OtherIsCharacter(other);
        }
    }
}
