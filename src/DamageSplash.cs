/*
 * Spawns a floating text splash from a prefab chosen by splash type, then optionally parents it,
 * places it, sets its text and can switch it to the crit animation. By default the instance
 * removes itself after three seconds.
 */
using TMPro;
using UnityEngine.Serialization;

public class DamageSplash : UnityEngine.MonoBehaviour {
    private const string PREFAB_PATH = "Prefabs/UI/";
    public static DamageSplash CreateSplash(SplashType type, string splashText,
        UnityEngine.Vector2 position, UnityEngine.Transform parent = null, bool autoDestroy=true, bool critAnim=false) {
        UnityEngine.GameObject splashPrefab = (UnityEngine.GameObject) UnityEngine.Object.Instantiate(
            UnityEngine.Resources.Load<UnityEngine.GameObject>(PREFAB_PATH + type + "Splash"));
        if (parent != null) {
            splashPrefab.transform.SetParent(parent);
        }
            
        splashPrefab.transform.position = position;
        splashPrefab.GetComponentInChildren<TextMeshPro>().text = splashText;
        if (critAnim) {
            splashPrefab.GetComponent<UnityEngine.Animation>().Stop();
            splashPrefab.GetComponent<UnityEngine.Animation>().Play("damagesplash_crit");
        }

        if (autoDestroy) {
            UnityEngine.Object.Destroy(splashPrefab, 3f);
        }

        return splashPrefab.GetComponent<DamageSplash>();
    }
}
