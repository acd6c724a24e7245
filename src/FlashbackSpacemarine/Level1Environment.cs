/*
 * Turns the level's beam towers and beams red at scene start when the saved GeneratorDown flag is
 * set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class Level1Environment : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> beamTowers;

        [SerializeField]
        private List<Renderer> beams;

        [SerializeField]
        private Material redBeamMaterial;

        [SerializeField]
        private Sprite redTowerSprite;

        private void Start()
        {
            if (GameData.SpacemarineData.HasFlag("GeneratorDown"))
            {
                SetBeamsRed();
            }
        }

        private void SetBeamsRed()
        {
            foreach (var beamTower in beamTowers)
            {
                // Each tower needs a direct child named top with a SpriteRenderer; otherwise Find
                // returns null and this line throws.
                beamTower.transform.Find("top").GetComponent<SpriteRenderer>().sprite = redTowerSprite;
            }

            foreach (var beam in beams)
            {
                beam.material = redBeamMaterial;
            }
        }
    }
}
