/*
 * Reads the Steam friend list, friend names and avatar images for the UI, returning null or an
 * empty string when the build is not a Steam build or Steam failed to initialise. Friends are read
 * from SteamFriends once and cached. Avatars are copied from Steam's RGBA buffer into a new
 * Texture2D and wrapped in a centred Sprite.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;


public class SteamLoader {

    /// <summary>
    /// Filled on the first successful call and returned as the same list from then on.
    /// </summary>
    private static List<CSteamID> steamFriends;

    public enum AvatarSize
    {
        Small,
        Medium,
        Large
    }

    // Online only is very rough at the moment.
    public static List<CSteamID> GetSteamFriends(bool onlineOnly= false)
    {
        if (ScriptDefines.STEAM_BUILD)
        {
            if (SteamManager.Initialized)
            {
                // onlineOnly is applied only while the cache is built: a later call with a
                // different flag still gets the first call's list.
                if (steamFriends is null)
                {
                    steamFriends = new List<CSteamID>();
                    const EFriendFlags flags = EFriendFlags.k_EFriendFlagImmediate;
                    int friendCount = SteamFriends.GetFriendCount(flags);
                    for (int i = 0; i < friendCount; ++i)
                    {
                        CSteamID friendSteamId = SteamFriends.GetFriendByIndex(i, flags);
                        EPersonaState state = SteamFriends.GetFriendPersonaState(friendSteamId);

                        // Only k_EPersonaStateOnline counts as online, so friends in any other
                        // persona state are skipped.
                        if (onlineOnly && state != EPersonaState.k_EPersonaStateOnline) { continue; }

                        steamFriends.Add(friendSteamId);
                    }
                }

                return steamFriends;
            }
        }

        return null;
    }

    public static string GetSteamFriendName(CSteamID id)
    {
        if (ScriptDefines.STEAM_BUILD)
        {
            if (SteamManager.Initialized)
            {
                return SteamFriends.GetFriendPersonaName(id);
            }
        }


        return string.Empty;

    }

    public static Sprite GetSteamFriendAvatar(CSteamID id, AvatarSize size = AvatarSize.Small)
    {
        if (ScriptDefines.STEAM_BUILD)
        {
            if (SteamManager.Initialized)
            {
                int textureIndex;
                int avatarImageRes;
                switch (size)
                {
                    default:
                        textureIndex = SteamFriends.GetSmallFriendAvatar(id);
                        avatarImageRes = 32;
                        break;
                    case AvatarSize.Medium:
                        textureIndex = SteamFriends.GetMediumFriendAvatar(id);
                        avatarImageRes = 64;
                        break;
                    case AvatarSize.Large:
                        textureIndex = SteamFriends.GetLargeFriendAvatar(id);
                        avatarImageRes = 184;
                        break;
                }

                // A negative index from the requested size falls back to the medium avatar at 64
                // pixels.
                if (textureIndex < 0)
                {
                    textureIndex = SteamFriends.GetMediumFriendAvatar(id);
                    avatarImageRes = 64;
                }

                // Twice the RGBA size: for 32 pixels, 4*32*32*2 = 8192 bytes are allocated, and
                // the loop reads only the first 4096.
                int length = 4 * avatarImageRes * avatarImageRes * 2;
                byte[] bytes = new byte[length];
                bool didGetImage = SteamUtils.GetImageRGBA(textureIndex, bytes, length);

                // When GetImageRGBA fails, execution falls through to the null return.
                if (didGetImage)
                {
                    Texture2D tex = new Texture2D(avatarImageRes, avatarImageRes);
                    Color32[] colorToSet = new Color32[avatarImageRes * avatarImageRes];

                    // Just by experimentation:
                    // First byte is red
                    // second is green
                    // third is blue
                    // fourth is alpha
                    for (int i = 0; i < colorToSet.Length; i++)
                    {
                        // Pixel i takes the four bytes starting at i*4, in R, G, B, A order.
                        Color32 col = new Color32(bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]);
                        colorToSet[i] = col;
                    }

                    tex.SetPixels32(colorToSet);
                    tex.Apply();
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
        }

        return null;
    }
}
