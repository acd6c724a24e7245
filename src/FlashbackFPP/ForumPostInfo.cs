/*
 * Serializable forum post data: author, picture, post count, texts and a friend index.
 */
using UnityEngine;

namespace FlashbackFPP
{
	[System.Serializable]
	public class ForumPostInfo 
	{
		public string username;
		public Sprite profilePic;
		public int posts;

		[TextArea]
		public string comment;

		[TextArea]
		public string objective;

		public int steamFriendIndex;
	}
}
