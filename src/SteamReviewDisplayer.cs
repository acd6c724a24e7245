using Steamworks;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component applies a steam review's data to graphics in the screen. Takes
/// what was originally set up in the hierarchy, and sets it using data.
/// This can optionally also load a steam user's avatar and name from steam and display that instead.
/// 
/// If not using steam data, you must set the values manually. Steam data only
/// replaces the name and avatar, and only when a steam friend is available.
/// 
/// That means Avatar Image and Steam Name
/// will be replaced by steam data if the Try Load From Steam is enabled.
/// </summary>
public class SteamReviewDisplayer : MonoBehaviour
{

	[Header("Review")]
	[SerializeField] bool thumbsUp = true;

	[Header("Helpfulness")]
	[SerializeField] int xOutOf;
	[SerializeField] int yFoundHelpful;

	[Header("User Info")]
	[SerializeField] bool tryLoadFromSteam;
	[SerializeField] Sprite avatarImage;
	[SerializeField] string steamName;
	[SerializeField] int productsInAccount;
	[SerializeField] int numReviews;

	[Header("Review Info")]
	[SerializeField] float hoursOnRecord;
	[SerializeField] string postDate;
	[TextArea]
	public string reviewText;

	[Header("References")]
	[SerializeField] Sprite thumbsUpImage;
	[SerializeField] Sprite thumbsDownImage;

	public bool Positive
	{
		get
		{
			return thumbsUp;
		}
	}

	void Start()
    {
		transform.Find("textbody_review").GetComponent<TMPro.TextMeshPro>().text = Localization.LocalizeText( reviewText );
		// The percentage is xOutOf divided by yFoundHelpful, so 3 and 4 give "75%". A
		// yFoundHelpful of zero makes a float division by zero, which prints as infinity or NaN
		// rather than throwing.
		transform.Find("text_helpfulness").GetComponent<TextMesh>().text = string.Format( Localization.LocalizeText("{0} of {1} people ({2}) found this review helpful"), xOutOf, yFoundHelpful, ( ( (float)xOutOf / (float)yFoundHelpful ) * 100f ).ToString( "0" ) + "%" );
		transform.Find("text_hours").GetComponent<TextMesh>().text = string.Format( Localization.LocalizeText("{0} hrs on record"), hoursOnRecord.ToString("0.0") );
		// The post date is shown only in English, because it is a raw string that is never passed
		// through localization.
		transform.Find( "text_posted" ).GetComponent<TextMesh>().text = Localization.CurrentLanguage == Language.English ? postDate : string.Empty;
		transform.Find( "text_reviews" ).GetComponent<TextMesh>().text = string.Format( Localization.LocalizeText("{0} reviews"), numReviews );
		transform.Find( "text_products" ).GetComponent<TextMesh>().text = string.Format( Localization.LocalizeText("{0} products in account"), productsInAccount );
		transform.Find( "text_name" ).GetComponent<TextMesh>().text = Localization.LocalizeText( steamName );
		transform.Find( "image_avatar" ).GetComponent<SpriteRenderer>().sprite = avatarImage;
		transform.Find( "image_thumbs" ).GetComponent<SpriteRenderer>().sprite = thumbsUp ? thumbsUpImage : thumbsDownImage;
		transform.Find( "text_recommended" ).GetComponent<TextMesh>().text = Localization.LocalizeText( thumbsUp ? "Recommended" : "Not Recommended" );

		// This runs after the serialized values are applied, so the Steam name and avatar
		// overwrite them only when a friend is found.
		if ( tryLoadFromSteam )
		{
			SetNameAndAvatarFromSteam();
		}
    }

	/// <summary>
	/// The index is static, so it is shared by every displayer. Successive reviews take successive
	/// friends and wrap around, so with 3 friends they get 0, 1, 2, 0.
	/// </summary>
	static int steamLoadId;
	void SetNameAndAvatarFromSteam()
	{
		List<CSteamID> steamFriends = SteamLoader.GetSteamFriends();
		// If the list is null or the index is out of range, the serialized name and avatar are
		// kept. This includes a list that shrank since the index was last advanced.
		if ( steamFriends != null && steamLoadId < steamFriends.Count )
		{
			transform.Find( "text_name" ).GetComponent<TextMesh>().text = SteamLoader.GetSteamFriendName( steamFriends[steamLoadId] );
			SpriteRenderer renderer = transform.Find( "image_avatar" ).GetComponent<SpriteRenderer>();
			renderer.sprite = SteamLoader.GetSteamFriendAvatar( steamFriends[steamLoadId], SteamLoader.AvatarSize.Small );
			// The avatar sprite is flipped vertically for display.
			renderer.flipY = true;

			steamLoadId++;
			if ( steamLoadId >= steamFriends.Count )
			{
				// Subtracting the count rather than setting zero keeps the index within range
				// after the increment.
				steamLoadId -= steamFriends.Count;
			}
		}
	}
}
