/*
 * Declares a weapon type that adds nothing to its UselessWeapon base.
 */
using UnityEngine;

namespace FlashbackSpacemarine 
{
    public class BombWeapon : UselessWeapon
    {
    }
}
