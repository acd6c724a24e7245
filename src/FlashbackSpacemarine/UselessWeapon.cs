/*
 * A Weapon subclass that adds nothing and keeps all base behaviour.
 */
namespace FlashbackSpacemarine
{
    public class UselessWeapon : Weapon
    {
    }
}
