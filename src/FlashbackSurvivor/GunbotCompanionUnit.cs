/*
 * Removes the companion from the team, hides it and clears its map space's occupant when the saved
 * data has no Gunbot upgrade.
 */
namespace FlashbackSurvivor
{
    public class GunbotCompanionUnit : Unit
    {
        protected override void Start()
        {
            base.Start();

            if (!GameData.SurvivorData.HasUpgradeOfType(UpgradeType.Gunbot))
            {
                UnitManager.instance.team.Remove(this);
                gameObject.SetActive(false);
                currentSpace.occupyingUnit = null;
            }
        }
    }
}
