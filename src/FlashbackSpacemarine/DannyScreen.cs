/*
 * Drives the face and status text of a screen that reacts to the generator. Each generator hit
 * advances a hurt face, and the fourth starts a death animation with an OFFLINE status. A scene
 * reload, or the generator coming back online, plays a laughing animation. It subscribes in Start,
 * so the generator's static instance must already be set by its Awake, and it unsubscribes in
 * OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class DannyScreen : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshPro text;

        [SerializeField]
        private SpriteRenderer face;

        [Header("Face Sprites")]
        [SerializeField]
        private Sprite laughing1;
        [SerializeField]
        private Sprite laughing2;
        [SerializeField]
        private Sprite calm;

        [SerializeField]
        private List<Sprite> hitSprites;

        [SerializeField]
        private List<Sprite> deathSprites;

        private int hitCount = 0;

        private void Start()
        {
            SceneStateManager.instance.sceneReloaded += OnSceneReloaded;

            DannyGenerator.instance.generatorHit += OnGeneratorHit;
            DannyGenerator.instance.goOnline += OnGoOnline;

            ShowTextStatus("Online");
        }

        private void OnDestroy() 
        {
            // Unity's null check on each singleton skips unsubscribing when that object is already
            // gone during teardown.
            if (SceneStateManager.instance)
            {
                SceneStateManager.instance.sceneReloaded -= OnSceneReloaded;
            }

            if (DannyGenerator.instance)
            {
                DannyGenerator.instance.generatorHit -= OnGeneratorHit;
                DannyGenerator.instance.goOnline -= OnGoOnline;
            }
        }

        private void ShowTextStatus(string status)
        {
            // The whole "Status: " plus status string is passed to localization as one text.
            text.text = Localization.LocalizeText("D.A.N.N.Y.", false) + "\n" + Localization.LocalizeText("Status: " + status, false);
        }
        private void OnGoOnline()
        {            
            Laugh();
            ShowTextStatus("BACK ONLINE");
        }

        private void OnSceneReloaded()
        {
            Laugh();
        }

        private void OnGeneratorHit()
        {
            hitCount += 1;

            // Hits one to three map to hitSprites[0] through [2], so the list needs at least three
            // entries. Hits after the fourth change nothing.
            if (hitCount < 4)
            {
                face.sprite = hitSprites[hitCount-1];
            }
            else
            if (hitCount == 4)
            {
                ShowTextStatus("OFFLINE");
                StartCoroutine(DeathSequence());
            }
        }

        private System.Collections.IEnumerator DeathSequence()
        {
            face.sprite = deathSprites[0];

            yield return new WaitForSeconds(0.3f);
            foreach (var s in deathSprites)
            {
                face.sprite = s;

                yield return new WaitForSeconds(0.3f);
            }
        }

        private void Laugh()
        {
            // Stopping all coroutines first cancels a running death sequence or an earlier laugh,
            // so they don't fight over the sprite.
            StopAllCoroutines();
            StartCoroutine(LaughingSequence());
        }

        private System.Collections.IEnumerator LaughingSequence()
        {
            int laughs = 0;
            // Makes fourteen toggles 0.1 s apart, which is about 1.4 s of laughing. The voice is
            // requested whenever the face lands on laughing1, which is seven times, through the
            // frequency-limited play call. The face then settles on calm.
            while ( laughs < 14 )
            {
                yield return new WaitForSeconds(0.1f);
                face.sprite = face.sprite == laughing1 ? laughing2 : laughing1;

                if (face.sprite == laughing1)
                {
                    AudioController.Instance.PlaySoundAtLimitedFrequency("danny_voice", 0.05f);
                }

                laughs++;
            }

            face.sprite = calm;
        }
    }
}
