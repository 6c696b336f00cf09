// Stands in for the Twitter part of Prime31's Social Networking plugin: TwitterCombo (the cross-platform facade),
// TwitterAndroid, TwitterManager (its events), all in the global namespace as TwitterServices and SocialNetwork use them,
// and Prime31.P31Error (a parameter type in SocialNetwork). No network: the login dialog signs in a local user;
// a status update (with or without an image) is written as a line to persistentDataPath/social.log and reported
// through requestDidFinishEvent. Events come on the next frame, as the plugin's did.
using System;
using System.Collections.Generic;
using System.IO;

namespace Prime31
{
    public class P31Error
    {
        public string message;

        public override string ToString()
        {
            return "<P31Error> " + message;
        }
    }
}

public static class TwitterManager
{
    public static event Action<string> loginSucceededEvent;
    public static event Action<string> loginFailedEvent;
    public static event Action<object> requestDidFinishEvent;
    public static event Action<string> requestDidFailEvent;

    static TwitterManager()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            loginSucceededEvent = null;
            loginFailedEvent = null;
            requestDidFinishEvent = null;
            requestDidFailEvent = null;
        });
    }

    internal static void RaiseLoginSucceeded(string username)
    {
        if (loginSucceededEvent != null) loginSucceededEvent(username);
    }

    internal static void RaiseLoginFailed(string error)
    {
        if (loginFailedEvent != null) loginFailedEvent(error);
    }

    internal static void RaiseRequestDidFinish(object response)
    {
        if (requestDidFinishEvent != null) requestDidFinishEvent(response);
    }

    internal static void RaiseRequestDidFail(string error)
    {
        if (requestDidFailEvent != null) requestDidFailEvent(error);
    }
}

public static class TwitterAndroid
{
    // the local user the login dialog signs in
    internal const string LocalUsername = "local_user";

    static bool s_initialised;
    static bool s_loggedIn;
    static int s_statusCount;

    static TwitterAndroid()
    {
        ServiceStandIns.RegisterReset(delegate
        {
            s_initialised = false;
            s_loggedIn = false;
            s_statusCount = 0;
        });
    }

    internal static void init(string consumerKey, string consumerSecret)
    {
        s_initialised = true;
    }

    internal static bool isLoggedIn()
    {
        return s_loggedIn;
    }

    internal static void showLoginDialog()
    {
        if (!s_initialised)
        {
            ServiceStandIns.NextFrame(delegate { TwitterManager.RaiseLoginFailed("Twitter has not been initialised: call init first"); });
            return;
        }
        s_loggedIn = true;
        ServiceStandIns.NextFrame(delegate { TwitterManager.RaiseLoginSucceeded(LocalUsername); });
    }

    internal static void logout()
    {
        s_loggedIn = false;
    }

    public static void postStatusUpdate(string status)
    {
        postStatusUpdate(status, null);
    }

    internal static void postStatusUpdate(string status, string pathToImage)
    {
        if (!s_loggedIn)
        {
            ServiceStandIns.NextFrame(delegate { TwitterManager.RaiseRequestDidFail("Not logged in to Twitter"); });
            return;
        }
        if (string.IsNullOrEmpty(status) || status.Trim().Length == 0)
        {
            // statuses/update refuses a tweet with no text
            ServiceStandIns.NextFrame(delegate { TwitterManager.RaiseRequestDidFail("Missing required parameter: status"); });
            return;
        }
        if (pathToImage != null && !File.Exists(pathToImage))
        {
            ServiceStandIns.NextFrame(delegate { TwitterManager.RaiseRequestDidFail("Image not found: " + pathToImage); });
            return;
        }

        string line = "twitter status: " + status;
        if (pathToImage != null)
        {
            line += " | image: " + pathToImage;
        }
        ServiceStandIns.SocialLog(line);

        // what the statuses/update request answered
        Dictionary<string, object> response = new Dictionary<string, object>();
        response["id_str"] = (++s_statusCount).ToString();
        response["text"] = status;
        response["screen_name"] = LocalUsername;
        ServiceStandIns.NextFrame(delegate { TwitterManager.RaiseRequestDidFinish(response); });
    }
}

/// <summary>The cross-platform facade; on Android it goes to TwitterAndroid.</summary>
public static class TwitterCombo
{
    public static void init(string consumerKey, string consumerSecret)
    {
        TwitterAndroid.init(consumerKey, consumerSecret);
    }

    public static bool isLoggedIn()
    {
        return TwitterAndroid.isLoggedIn();
    }

    public static void showLoginDialog()
    {
        TwitterAndroid.showLoginDialog();
    }

    public static void logout()
    {
        TwitterAndroid.logout();
    }

    public static void postStatusUpdate(string status)
    {
        TwitterAndroid.postStatusUpdate(status, null);
    }

    public static void postStatusUpdate(string status, string pathToImage)
    {
        TwitterAndroid.postStatusUpdate(status, pathToImage);
    }
}
