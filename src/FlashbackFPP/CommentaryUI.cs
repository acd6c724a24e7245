/*
 * Shows the voice-log commentary panel and its subtitles. Each unpaused frame, both LerpPosition
 * panels are aimed at their on or off positions from VoiceLogManager's playing state. SubtitleData
 * is reloaded when the voice-over id changes, and the localized line for the current playback time
 * is shown. E toggles the saved subtitle setting, and Start snaps the panels into place.
 */
using UnityEngine;
using TMPro;

namespace FlashbackFPP
{
    public class CommentaryUI : MonoBehaviour
    {
        /// <summary>
        /// Panel local coordinates: the commentary panel slides on X and the subtitles panel slides
        /// on Y.
        /// </summary>
        private const float COMMENTARY_PANEL_ON_X = -8.265f;
        private const float COMMENTARY_PANEL_OFF_X = -12.0f;
        private const float SUBTITLES_PANEL_ON_Y = -4.66f;
        private const float SUBTITLES_PANEL_OFF_Y = -6.25f;

        [SerializeField]
        private LerpPosition commentaryUIPanel;
        [SerializeField]
        private LerpPosition subtitlesPanel;
        [SerializeField]
        private TextMeshPro subtitleText;

        /// <summary>
        /// Voice-over id from the previous check; when it differs from the current id, subtitles
        /// are reloaded.
        /// </summary>
        private string lastVOId;
        private SubtitleData currentSubtitleData;

        private void Start()
        {
            if (VoiceLogManager.instance != null)
            {
                CheckForNewSubtitles();
            }
            SetCommentaryPanelPositions(true);
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            UpdateCommentaryPanel();

            if (Input.GetKeyDown(KeyCode.E))
            {
                GameData.FPPData.subtitlesEnabled = !GameData.FPPData.subtitlesEnabled;
            }
        }

        private void UpdateCommentaryPanel()
        {
            if (VoiceLogManager.instance != null)
            {
                SetCommentaryPanelPositions();
                CheckForNewSubtitles();
                DisplaySubtitles();
            }
        }

        private void DisplaySubtitles()
        {
            if (currentSubtitleData != null)
            {
                subtitleText.text = Localization.LocalizeText(currentSubtitleData.GetLineAtTime(VoiceLogManager.instance.CurrentVOTime));
            }
        }

        private void CheckForNewSubtitles()
        {
            string id = VoiceLogManager.instance.CurrentVOID;
            // Reloads only when the id changes, so Resources.Load runs once per clip rather than
            // every frame; a null or empty id clears the subtitles.
            if (lastVOId != id)
            {
                if (string.IsNullOrEmpty(id))
                {
                    currentSubtitleData = null;
                }
                else
                {
                    currentSubtitleData = GetSubtitlesData(id);
                }
            }
            lastVOId = id;
        }

        private SubtitleData GetSubtitlesData(string id)
        {
            // Looks the asset up by voice-over id under a Resources folder; when no asset is found
            // the result is null, which keeps the subtitle panel off.
            return Resources.Load<SubtitleData>("Data/Subtitles/" + id);
        }

        private void SetCommentaryPanelPositions(bool immediate = false)
        {
            bool isPlaying = VoiceLogManager.instance != null && VoiceLogManager.instance.IsPlaying;
            float commentaryTarget = isPlaying ? COMMENTARY_PANEL_ON_X : COMMENTARY_PANEL_OFF_X;
            commentaryUIPanel.LocalPosition = new Vector2(commentaryTarget, commentaryUIPanel.LocalPosition.y);

            bool subtitlesExist = currentSubtitleData != null && GameData.FPPData.subtitlesEnabled;
            // The subtitle panel is on only while audio plays, a subtitle asset was loaded and
            // subtitles are enabled.
            float subtitlesTarget = isPlaying && subtitlesExist ? SUBTITLES_PANEL_ON_Y : SUBTITLES_PANEL_OFF_Y;
            subtitlesPanel.LocalPosition = new Vector2(subtitlesPanel.LocalPosition.x, subtitlesTarget);

            // With immediate, the transform is set straight to intendedPos instead of waiting for
            // LerpPosition to move it there.
            if (immediate)
            {
                commentaryUIPanel.transform.localPosition = commentaryUIPanel.intendedPos;
                subtitlesPanel.transform.localPosition = subtitlesPanel.intendedPos;
            }
        }
    }
}
