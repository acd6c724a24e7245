/*
 * Hides sceneOutsideEdge on entering this room and shows it again on leaving.
 */
using TMPro;
using UnityEngine;

public class OutsideFront : Room
{
    [Header("Outside Front")]
        [SerializeField] GameObject sceneOutsideEdge;
    
    public override void OnEnter () {
        sceneOutsideEdge.SetActive(false);
    }

    public override void OnExit () {
        sceneOutsideEdge.SetActive(true);
    }
}
