/*
 * A ComputerScreen whose back panel flickers when a puzzle session begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class SadoScreen : ComputerScreen
    {
        [Header("Sado Screen")]
        [SerializeField]
        private Material blackMaterial;
        [SerializeField]
        private Material litMaterial;
        [SerializeField]
        private Renderer screenBack;

        protected override void OnBeginPuzzleSequence()
        {
            StartCoroutine(FlickerScreen());
        }

        /// <summary>
        /// Starting 0.5 s in, switches the back between black and lit in 0.05 s and then 0.1 s
        /// steps, about 0.8 s in all, and ends on blackMaterial.
        /// </summary>
        private IEnumerator FlickerScreen()
        {
            yield return new WaitForSeconds(0.5f);
            screenBack.material = blackMaterial;
            yield return new WaitForSeconds(0.05f);
            screenBack.material = litMaterial;
            yield return new WaitForSeconds(0.05f);
            screenBack.material = blackMaterial;
            yield return new WaitForSeconds(0.1f);
            screenBack.material = litMaterial;
            yield return new WaitForSeconds(0.1f);
            screenBack.material = blackMaterial;
        }
    }
}
