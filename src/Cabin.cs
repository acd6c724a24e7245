/*
 * Drives the cabin room's powered devices. Each unpaused frame, Update polls two CabinPoweredNode
 * inputs. Powering the fireplace node sets the FireplaceUnlocked flag and opens the gate once,
 * which also enables the gated batteries' colliders. A change in the computer node's power toggles
 * the PC screen and lamps. OnEnter replays the gate from the saved flag without sound and may
 * destroy the guest room key.
 */
using UnityEngine;
using System.Collections.Generic;
using SaveLoad;

public class Cabin : Room 
{
    [Header("Fireplace")]
        [SerializeField] private CabinPoweredNode fireplaceNode;
        [SerializeField] private Animation fireplaceGateAnim;
        private bool fireplaceOpened;

    [Header("PC Desk")]
        [SerializeField] private CabinPoweredNode computerNode;
        [SerializeField] private GameObject screenPC;
        [SerializeField] private GameObject lampOn;
        [SerializeField] private GameObject lampOff;
        /// <summary>
        /// Holds last frame's power state, so SetPCActive runs only on a change; for example, false
        /// then true calls it once with true.
        /// </summary>
        private bool pcWasPowered;

    [Header("Guest Room Keys")]
        [SerializeField] private DoorVolume guestRoom1Door;
        [SerializeField] private GrabbableObject guestRoom1Key;
        
        [SerializeField] private List<GrabbableObject> gatedBatteries = new List<GrabbableObject>();
        
        
        public override void OnEnter () 
        {
            if (GameData.ProgressFlagMet(GameData.MainProgressFlag.FireplaceUnlocked)) UnlockFireplace(true);
            // Runs on every entry, so the battery colliders stay disabled while the gate is
            // closed.
            SetBatteriesActive(fireplaceOpened);
            
            // The null check skips the key once it has been destroyed on an earlier entry.
            if (guestRoom1Door.GetSaveState().boolVal == false && guestRoom1Key != null) Destroy(guestRoom1Key.gameObject);
        }
        
        void Update () {
            if (InGameOptions.Paused) return;
            
            UpdateFireplaceGate();
            if ((computerNode.Powered && !pcWasPowered) || (!computerNode.Powered && pcWasPowered)) SetPCActive(computerNode.Powered);
            pcWasPowered = computerNode.Powered;
        }
        void UpdateFireplaceGate () {
            if (fireplaceOpened == false && fireplaceNode.Powered) {
                GameData.SetFlagValue(GameData.MainProgressFlag.FireplaceUnlocked, true);
                UnlockFireplace();
            }
        }
        void UnlockFireplace (bool immediate = false) {
            if (fireplaceOpened == false) {
                fireplaceOpened = true;
                SetBatteriesActive(true);
                fireplaceGateAnim.Play();
                
                // A normalizedTime of 1 jumps the clip to its end, which shows an already-open
                // gate without playing the sounds.
                if (immediate) fireplaceGateAnim["cabin_fireplace_open"].normalizedTime = 1;
                else {
                    AudioController.Instance.PlaySound("Elevator_Door_Spacemarine_Open");
                    AudioController.Instance.PlaySound("FPP_Programming_UI_Confirm");
                }
            }
        }
        void SetPCActive (bool active) {
            screenPC.SetActive(active);
            lampOn.SetActive(active);
            lampOff.SetActive(!active);
            
            AudioController.Instance.PlaySoundAtLimitedFrequency(active ? "Laboratory_Light" : "Breaker_Flip 2", 0.4f, 1, 1);
        }
        void SetBatteriesActive (bool active) {
            foreach (GrabbableObject g in gatedBatteries) {
                g.GetComponent<BoxCollider2D>().enabled = active;
            }
        }
}
