// Stands in for the Facebook SDK for Unity (5.x/6.x): FB, FBResult, the delegates, Facebook.HttpMethod.
// Only what the game calls (FacebookServices, OnlineServices, SocialNetwork, DeltaDNAInstance). No network:
// logging in succeeds as a local user; a feed post or a photo post (FB.API) is written as a line to
// persistentDataPath/social.log and reported as done. Callbacks come on the next frame, never with a null result.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
    public enum HttpMethod
    {
        POST,
    }
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

/// <summary>What the SDK hands its callbacks: the response text (JSON) or an error.</summary>
public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}

public static class FB
{
    // the local user every login signs in as
    const string LocalUserId = "100000000000001";

    static bool s_loggedIn;
    static string s_grantedScopes = string.Empty;
    static int s_postCount;

    static FB()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            s_loggedIn = false;
            s_grantedScopes = string.Empty;
            s_postCount = 0;
        });
    }

    public static bool IsLoggedIn
    {
        get { return s_loggedIn; }
    }

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse = null)
    {
        if (onInitComplete != null)
        {
            ServiceStandIns.NextFrame(delegate { onInitComplete(); });
        }
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        s_loggedIn = true;
        s_grantedScopes = string.IsNullOrEmpty(scope) ? "public_profile" : "public_profile," + scope;
        string text = "{\"is_logged_in\":true,\"user_id\":\"" + LocalUserId + "\",\"access_token\":\"local-" + LocalUserId +
                      "\",\"granted_scopes\":\"" + s_grantedScopes + "\"}";
        Answer(callback, new FBResult(text, null));
    }

    public static void Logout()
    {
        s_loggedIn = false;
        s_grantedScopes = string.Empty;
    }

    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
                            string mediaSource, string actionName, string actionLink, string reference,
                            Dictionary<string, string[]> properties, FacebookDelegate callback)
    {
        // the feed dialog lets the user post whether or not the game has logged in
        List<string> shown = new List<string>();
        foreach (string part in new string[] { linkName, linkCaption, linkDescription, link, picture })
        {
            if (!string.IsNullOrEmpty(part) && part.Trim().Length > 0)
            {
                shown.Add(part.Trim());
            }
        }
        ServiceStandIns.SocialLog("facebook feed: " + string.Join(" | ", shown.ToArray()));
        Answer(callback, new FBResult("{\"id\":\"" + LocalUserId + "_" + (++s_postCount) + "\"}", null));
    }

    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, WWWForm formData)
    {
        if (!s_loggedIn)
        {
            Answer(callback, new FBResult(string.Empty, "An active access token must be used to query information about the current user."));
            return;
        }
        // the form the game built: text fields (the message) and binary fields (the image)
        List<string> texts = new List<string>();
        List<string> files = new List<string>();
        if (formData != null)
        {
            foreach (KeyValuePair<string, object> field in formData.m_fields)
            {
                byte[] contents = field.Value as byte[];
                if (contents != null)
                {
                    files.Add(field.Key + " " + contents.Length + " bytes");
                }
                else
                {
                    texts.Add(field.Value as string);
                }
            }
        }
        string line = "facebook photo (" + method + " " + query + "): " + string.Join(" ", texts.ToArray());
        if (files.Count > 0)
        {
            line += " | " + string.Join(", ", files.ToArray());
        }
        ServiceStandIns.SocialLog(line);
        Answer(callback, new FBResult("{\"id\":\"" + (++s_postCount) + "\",\"post_id\":\"" + LocalUserId + "_" + s_postCount + "\"}", null));
    }

    public static void GetDeepLink(FacebookDelegate callback)
    {
        // the game was not opened from a Facebook link
        Answer(callback, new FBResult(string.Empty, null));
    }

    static void Answer(FacebookDelegate callback, FBResult result)
    {
        if (callback != null)
        {
            ServiceStandIns.NextFrame(delegate { callback(result); });
        }
    }
}
