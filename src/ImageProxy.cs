using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fetches the pictures that the server names by url (avatars, offers, news, maps), once per
/// url: later requests for the same url get the same texture.
/// </summary>
public static class ImageProxy
{
    const string SOCIAL_IMAGE_URL = "https://graph.facebook.com/{0}/picture?type=large";

    static readonly Dictionary<string, Texture> cache = new Dictionary<string, Texture>();

    public static void GetImage(string url, delOnImageLoaded callback)
    {
        // Without a url there is nothing to fetch, and the callback never comes.
        if (string.IsNullOrEmpty(url))
            return;

        Texture tex;
        if (!cache.TryGetValue(url, out tex))
        {
            tex = Download(url);
            cache[url] = tex;
        }
        callback(tex, url);
    }

    /// <summary>
    /// The profile picture of a social network user.
    /// </summary>
    public static void GetSocialImage(string id, delOnImageLoaded callback)
    {
        GetImage(string.Format(SOCIAL_IMAGE_URL, id), callback);
    }

    /// <summary>
    /// The engine's texture for the picture at the url; the engine stand-in gives a blank one.
    /// </summary>
    static Texture Download(string url)
    {
        Texture2D tex = new Texture2D(4, 4);
        tex.name = url;
        return tex;
    }
}
