using System;

// Twitter half of SocialNetwork: logging in goes through OnlineServices (TwitterServices), like Facebook's does.
public partial class SocialNetwork
{
    void LoginForTwitter(Action onLoginComplete)
    {
        TwitterPermissions.loginSuccessCallback = onLoginComplete;
        OnlineServices.Instance.TwitterLogin(OnTwitterLoginSucceeded, OnTwitterLoginFailed);
    }

    // OnlineServices.ActionComplete carries no details, unlike the Twitter plugin's events that TwitterPermissions takes
    void OnTwitterLoginSucceeded()
    {
        m_twitterPermissions.LoginSucceeded(string.Empty);
    }

    void OnTwitterLoginFailed()
    {
        m_twitterPermissions.LoginFailed(string.Empty);
    }
}
