using System;
using System.Collections.Generic;
using Facebook.Unity;

public static class FBLogin
{
    /// <summary>
    /// Logs in with read permissions, then calls back whatever the outcome.
    /// </summary>
    public static void PromptForLogin(Action callback)
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, delegate(ILoginResult result)
        {
            callback();
        });
    }
}
