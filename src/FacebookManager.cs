using System;
using UnityEngine;
using Facebook.Unity;

/// <summary>
/// The player's Facebook session: asks friends for lives and invites them.
/// </summary>
public class FacebookManager
{
    string selfID;

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    public void AskForLife()
    {
        FB.AppRequest("Send me a life so I can keep playing!", title: "Ask for a life", callback: OnRequestSent);
    }

    public void InviteFriends()
    {
        FB.AppRequest("Come and play with me!", title: "Invite friends", callback: OnRequestSent);
    }

    void OnRequestSent(IAppRequestResult result)
    {
        Debug.Log(result.Error == null ? "Request sent" : "Request failed: " + result.Error);
    }

    /// <summary>
    /// Asks the Graph API who the player is and keeps the id.
    /// </summary>
    public void GetSelfID(Action<string> onSuccess, Action<string> onFailure)
    {
        FB.API("me", HttpMethod.GET, delegate(IGraphResult result)
        {
            if (result.Error != null)
            {
                if (onFailure != null)
                    onFailure(result.Error);
                return;
            }
            this.selfID = result.ResultDictionary["id"].ToString();
            if (onSuccess != null)
                onSuccess(this.selfID);
        });
    }
}
