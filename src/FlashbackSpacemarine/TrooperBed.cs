/*
 * Hides an active trooper in a bed until it is alerted. Start hides the trooper's Body and shadow
 * children and leaves sleepingTrooper in view. Update waits for the EnemyAI to report Alerted,
 * then shows those children again, hides sleepingTrooper, swaps the cover to the open sprite and
 * stops updating. If the trooper is missing or inactive, the bed opens at once and Update never
 * runs.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class TrooperBed : MonoBehaviour
    {
        [SerializeField] EnemyAI trooper;
        [SerializeField] GameObject sleepingTrooper;
        [SerializeField] SpriteRenderer cover;
        [SerializeField] Sprite openSprite;

        GameObject trooperBody;
        GameObject trooperShadow;

        private void Start()
		{
			if (trooper != null && trooper.isActiveAndEnabled)
            {
                trooperBody = trooper.transform.Find("Body").gameObject;
                trooperShadow = trooper.transform.Find("shadow").gameObject;
                trooperBody.SetActive(false);
                trooperShadow.SetActive(false);
            }
			else
            {
                enabled = false;
                OpenBed();
            }
		}

		private void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

            if (trooper.Alerted)
            {
                GetOutOfBed();
                enabled = false;
            }
		}

        void GetOutOfBed()
        {
            // trooperShadow is set together with trooperBody in Start, so checking the body covers
            // both.
            if (trooperBody != null)
            {
                trooperBody.SetActive(true);
                trooperShadow.SetActive(true);
                OpenBed();
            }
        }

        void OpenBed()
        {
            sleepingTrooper.SetActive(false);
            cover.sprite = openSprite;
        }
    }
}
