/*
 * Counts player entries into this trigger; every eleventh entry resets the count, enables the
 * encounter trigger and unlocks an achievement.
 */
using UnityEngine;


namespace FlashbackSorceress
{
    public class MissingnoVolume : MonoBehaviour
    {
       public Collider2D encounterTrigger;

        /// <summary>
        /// Because the field is static, one count is shared by every instance and is not reset when
        /// a new instance is created.
        /// </summary>
        static int hitCount = 0;

        private void OnTriggerEnter2D(Collider2D other)
        {
            OverworldPlayerController player = other.GetComponent<OverworldPlayerController>();
            if (player != null)
            {
                hitCount++;
                // The test is greater than 10, so entries one through ten do nothing and the
                // eleventh fires.
                if(hitCount > 10)
                {
                    hitCount = 0;
                    encounterTrigger.enabled = true;
                    AchievementManager.Unlock(Achievement.ACH_SORCERESS_SECRET);
                }
            }
        }
    }
}
