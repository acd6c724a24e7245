/*
 * Shooting a coin collects it through its Coin component, and the shot counts as fired.
 */
using FlashbackPlatformer;

namespace FlashbackSurvivor
{
    public class CoinShootable : SWKModShootable
    {
        public override bool OnShoot()
        {
            GetComponent<Coin>().Collect();
            return true;
        }
    }
}
