/*
 * Shows a slide-in panel describing whichever unit UnitManager reports as examined. Start
 * subscribes to DidExamineUnit, records the on-screen position, and caches portraits and fixed
 * localized strings. OnExamineUnit places the panel on the side away from the unit, slides it in
 * through LerpPosition, activates the matching portrait and fills the text. Update rewrites the
 * stats every unpaused frame, so health and out-of-moves changes show while the unit stays
 * examined.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace FlashbackSurvivor {
    public class UnitPanel : MonoBehaviour {


        [SerializeField]
        private Transform portraits;
        [SerializeField]
        private TextMeshPro nameText;
        [SerializeField]
        private TextMeshPro descriptionText;
        [SerializeField]
        private TextMeshPro healthText;
        [SerializeField]
        private TextMeshPro damageText;
        [SerializeField]
        private SpriteRenderer healthIcon;
        [SerializeField]
        private Transform screenUI;
        [Header("Colors")]

        [SerializeField]
        private Color highHealthColor;
        [SerializeField]
        private Color mediumHealthColor;
        [SerializeField]
        private Color lowHealthColor;

        private Unit currentUnit;
        /// <summary>
        /// Captured from the scene layout in InitPosition and mirrored in x whenever the side
        /// changes.
        /// </summary>
        private Vector2 onScreenPosition;
        /// <summary>
        /// Off-screen distance. The panel waits this far left of onScreenPosition on the left side,
        /// or this far right on the right side.
        /// </summary>
        private const float MOVE_AMOUNT = 6f;
        private List<Transform> allPortraits;
        private string localizedName;
        private string localizedDescription;

        private string localizedOutOfMoves;
        private string localizedALot;

        /// <summary>
        /// Starts true to match InitPosition, which moves the panel off to the left.
        /// </summary>
        private bool leftSide = true;

        void Start() {
            UnitManager.instance.DidExamineUnit += OnExamineUnit;
            InitPosition();
            // Includes inactive children and the portraits transform itself. ActivatePortrait only
            // toggles direct children.
            allPortraits = new List<Transform>( portraits.GetComponentsInChildren<Transform>( true ) );
            LocalizeConstantText();
        }

        void Update() {
            if ( InGameOptions.Paused ) {
                return;
            }
            if ( currentUnit != null ) {
                FormatStatsText( currentUnit );
            }
        }

        private void LocalizeUnitText() {
            localizedName = Localization.LocalizeText( GetUnitName( currentUnit ), false );
            localizedDescription = Localization.LocalizeText( currentUnit.stats.description, false );
        }

        private void LocalizeConstantText() {
            localizedALot = Localization.LocalizeText( "A lot", false );
            localizedOutOfMoves = Localization.LocalizeText( "OUT OF MOVES for this turn.", false );
        }

        public void Hide() {
            // Only the lerp target changes, so the panel slides out from wherever it is.
            // currentUnit is kept.
            GetComponent<LerpPosition>().LocalPosition = onScreenPosition + ( Vector2.left * MOVE_AMOUNT * ( leftSide ? 1f : -1f ) );
        }

        private void OnExamineUnit( Unit unit ) {
            // Null and re-examining the same unit are ignored, so the panel stays up until Hide is
            // called or another unit is examined.
            if ( unit != null && unit != currentUnit ) {
                if ( SurvivorCameraController.instance != null ) {
                    // The panel goes on the side opposite the unit: a unit left of the camera puts
                    // it on the right.
                    bool onLeftSide = unit.transform.position.x < SurvivorCameraController.instance.transform.position.x;
                    SetSide( !onLeftSide );
                }
                currentUnit = unit;
                DisplayUnit( unit );
            }
        }

        private void SetSide( bool left ) {
            // A negative x scale mirrors the panel, and screenUI is flipped the same way.
            transform.localScale = new Vector2( left ? 1f : -1f, 1f );
            screenUI.transform.localScale = new Vector2( left ? 1f : -1f, 1f );
            // On a side change, both the stored on-screen spot and the current position are
            // mirrored. The lerp target is set to the new position so the panel does not slide
            // across.
            if ( leftSide != left ) {
                onScreenPosition = new Vector2( -onScreenPosition.x, onScreenPosition.y );
                LerpPosition position = GetComponent<LerpPosition>();
                transform.localPosition = new Vector2( -transform.localPosition.x , transform.localPosition.y );
                position.LocalPosition = transform.localPosition;
            }
            leftSide = left;
        }

        private void DisplayUnit( Unit unit ) {
            // Jumps off-screen on its current side, then slides in toward onScreenPosition.
            transform.localPosition = onScreenPosition + ( Vector2.left * MOVE_AMOUNT * ( leftSide ? 1f : -1f ) );
            GetComponent<LerpPosition>().LocalPosition = onScreenPosition;
            // The localized name and description are cached per unit here, and FormatStatsText
            // reuses them each frame.
            LocalizeUnitText();
            ActivatePortrait( unit );
            FormatStatsText( unit );
        }

        private void ActivatePortrait( Unit unit ) {
            foreach ( Transform portrait in allPortraits ) {
                // Only direct children of portraits count as portraits. Their nested children are
                // left as they are.
                if ( portrait.parent == portraits ) {
                    portrait.gameObject.SetActive( false );
                }
            }
            Transform nextPortrait = GetPortrait( unit );
            if ( nextPortrait != null ) {
                nextPortrait.gameObject.SetActive( true );
            }
        }

        private Transform GetPortrait( Unit unit ) {
            string unitName = GetUnitName( unit );
            // Looks up by display name first, then by unitId. With no match, all portraits stay
            // hidden.
            Transform portrait = allPortraits.Find( x => x.name == unitName );
            //if we didnt find portrait with the unit name try to find it with the id
            if ( portrait == null ) {
                portrait = allPortraits.Find( x => x.name == unit.stats.unitId );
            }
            return portrait;
        }

        private void FormatStatsText( Unit unit ) {
            nameText.SetText( localizedName );
            if ( unit.IsFriendly && unit.CompletedOrders ) {
                descriptionText.SetText( localizedOutOfMoves );
            } else {
                descriptionText.SetText( localizedDescription );
            }
            // Damage above 1000 shows the localized "A lot" text instead of the number.
            damageText.SetText( unit.stats.AttackDamage > 1000 ? localizedALot : unit.stats.AttackDamage.ToString() );
            healthText.SetText( unit.stats.currentHealth.ToString() + "/" + unit.stats.MaxHealth );

            // At or below 25% health uses the low color, at or below 75% the medium color, and
            // above that the high color. For example, 3/10 is medium and 2/10 is low.
            float normalizedHealth = ( (float) unit.stats.currentHealth ) / unit.stats.MaxHealth;
            Color textColor = highHealthColor;
            if ( normalizedHealth <= .25f ) {
                textColor = lowHealthColor;
            } else if ( normalizedHealth <= .75f ) {
                textColor = mediumHealthColor;
            }

            healthText.color = textColor;
            healthIcon.color = textColor;
        }

        /// <summary>
        /// Removes every "Unit" and "3D" substring from the GameObject name. The result is also the
        /// first key GetPortrait tries.
        /// </summary>
        private string GetUnitName( Unit unit ) {
            //make the name look pretty
            return unit.name.Replace( "Unit", string.Empty ).Replace( "3D", string.Empty );
        }

        private void InitPosition() {
            onScreenPosition = transform.localPosition;
            // Starts hidden to the left, with the lerp target on the same spot, so nothing moves
            // until a unit is examined.
            transform.localPosition = onScreenPosition + ( Vector2.left * MOVE_AMOUNT );
            GetComponent<LerpPosition>().LocalPosition = transform.localPosition;
        }
    }
}
