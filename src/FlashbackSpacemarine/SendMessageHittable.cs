/*
 * Takes no damage itself; every hit is only forwarded to its parents as a HittableHit message
 * carrying this component.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SendMessageHittable : Hittable
    {
        public override void OnHit(float damage, Vector2 velocity, ShooterType shooter)
        {
            SendMessageUpwards("HittableHit", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
