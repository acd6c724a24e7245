/*
 * A singleton forum-post card that moves by setting its LerpPosition target. It can slide in from
 * the side, sit raised so only the objective shows, or rise out of view and then deactivate. Text
 * is localized, and the post count goes through a "{0} posts" template. The username can be
 * replaced by a Steam friend's name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Steamworks;

namespace FlashbackFPP
{
    public class FPPForumPost : MonoBehaviour
    {
        public static FPPForumPost instance;

        [Header("References")]
        [SerializeField]
        private LerpPosition positioner;
        [SerializeField]
        private SpriteRenderer usernameSR;
        [SerializeField]
        private TextMeshPro usernameText;
        [SerializeField]
        private TextMeshPro commentText;
        [SerializeField]
        private TextMeshPro objectiveText;
        [SerializeField]
        private TextMeshPro postsText;

        [SerializeField]
        private float showObjectiveYPos = 1.7f;

        private readonly Vector2 START_POS = new Vector2(20.0f, 0.0f);

        private void Awake()
        {
            // Any later copy destroys its whole GameObject, so the first registered instance stays
            // in place.
            if (instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }

        private void Start()
        {
            Deactivate();

            // Both the lerp target and the actual transform are set to START_POS, so the card
            // doesn't drift on its own before it is first shown.
            this.positioner.LocalPosition = this.positioner.transform.localPosition = START_POS;
        }

        public void ShowPost(ForumPostInfo info)
        {
            AudioController.Instance.PlaySound("Review_Open");

            positioner.gameObject.SetActive(true);

            // The card jumps to START_POS and then targets zero, so every post slides in from (20,
            // 0), even when one was already showing.
            positioner.transform.localPosition = START_POS;
            positioner.LocalPosition = Vector2.zero;

            DisplayInfo(info);
        }

        public void ShowOnlyObjective()
        {
            AudioController.Instance.PlaySound("Review_Open");

            // Only the target moves here and nothing is activated. The card stays invisible if it
            // was deactivated and ShowPost hasn't run since.
            positioner.LocalPosition = new Vector2(0.0f, showObjectiveYPos);
        }

        public void HideEntirely()
        {
            positioner.LocalPosition = new Vector2(0.0f, 5.0f);
            // The 0.5 s delay lets the card slide up to Y 5 before it is switched off.
            CustomCoroutine.WaitThenExecute(0.5f, Deactivate);
        }

        private void Deactivate()
        {
            this.positioner.gameObject.SetActive(false);
        }

        private void DisplayInfo(ForumPostInfo info)
        {
            this.usernameText.SetText(info.username);
            this.usernameSR.sprite = info.profilePic;
            // The count is localized through a template and filled with the number. For example,
            // 12 gives the localized form of "12 posts".
            this.postsText.SetText(String.Format(Localization.LocalizeText("{0} posts", false), info.posts.ToString()));
            this.commentText.SetText(Localization.LocalizeText(info.comment, false));
            this.objectiveText.SetText(Localization.LocalizeText(info.objective, false));
            TryApplySteamFriend(info.steamFriendIndex);
        }

        private void TryApplySteamFriend(int friendIndex)
        {
            List<CSteamID> friends = SteamLoader.GetSteamFriends(false);
            // Runs after the username text is set, so a valid friend index overrides the post's
            // own username. A null list or an index at or beyond the count leaves it unchanged.
            if (friends != null && friendIndex < friends.Count)
            {
                this.usernameText.SetText(SteamLoader.GetSteamFriendName(friends[friendIndex]));
            }
        }
    }
}
