/*
 * Opens its MapScrapShop while the player occupies this node and closes it when they leave. It
 * does this by passing the node's occupancy callbacks to SetOpen, after the base handling runs.
 */
namespace FlashbackSurvivor
{
    using UnityEngine;

    public class ShopMapNode : MapNode
    {
        [Header("Shop Node")]
        [SerializeField]
        private MapScrapShop shop = null;

        public override void OnBecomeOccupied()
        {
            base.OnBecomeOccupied();
            this.OpenShop();
        }

        public override void OnBecomeUnoccupied()
        {
            base.OnBecomeUnoccupied();
            this.CloseShop();
        }

        private void OpenShop()
        {
            this.shop.SetOpen(true);
        }

        private void CloseShop()
        {
            this.shop.SetOpen(false);
        }
    }
}
