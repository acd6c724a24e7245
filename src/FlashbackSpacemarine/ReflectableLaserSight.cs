/*
 * Extends the laser sight so that when its ray hits a Mirror-tagged object, a detached copy of
 * this whole object is placed at the hit point and aimed along the reflected direction. The copy
 * is itself a ReflectableLaserSight, so a chain of mirrors gives a chain of copies. When the ray
 * stops hitting a mirror, the copy and every copy after it are destroyed.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class ReflectableLaserSight : LaserSight
    {
        private ReflectableLaserSight reflection;

        /// <summary>
        /// The copy has no parent, so it must be destroyed here rather than along with this object.
        /// </summary>
        private void OnDestroy()
        {
            CleanupReflection();
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) return;
            
            base.Update();

            bool usedOldReflection = false;
            if (currentRaycastHit.transform != null && currentRaycastHit.transform.gameObject.tag == "Mirror")
            {
                if (reflection == null)
                {
                    CreateReflection();
                }
                UpdateReflection(currentRaycastHit.point, currentRaycastHit.normal);
                usedOldReflection = true;
            }

            if (!usedOldReflection && reflection != null)
            {
                CleanupReflection();
            }
        }

        public void CleanupReflection()
        {
            if (reflection != null)
            {
                reflection.CleanupReflection();
                Destroy(reflection.gameObject);
                reflection = null;
            }
        }

        private void UpdateReflection(Vector2 point, Vector2 normal)
        {
            reflection.transform.position = point;
            Vector2 reflect = Vector2.Reflect(-rayDir, normal);
            reflection.transform.right = reflect;
        }

        private void CreateReflection()
        {
            GameObject reflectionGO = Instantiate(gameObject);
            reflectionGO.transform.SetParent(null);

            reflection = reflectionGO.GetComponent<ReflectableLaserSight>();
        }

    }
}
