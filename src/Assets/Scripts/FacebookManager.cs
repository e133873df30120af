/*
 * Wraps the Facebook SDK. Start initialises it, and Login requests profile, email and friends read
 * permissions. HandleResult reports the login outcome to the stored callback, while init
 * completion only logs the SDK state.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Facebook;
using Facebook.Unity;

public class FacebookManager : MonoBehaviour {

    /// <summary>
    /// Holds the callback of the latest Login; a second Login before the first result replaces it.
    /// </summary>
    private Action<bool> m_loginCallback;

	// Use this for initialization
	void Start ()
    {
        FB.Init(this.OnInitComplete, this.OnHideUnity);
    }

    public void Login(Action<bool> callback)
    {
        m_loginCallback = callback;
        //CALLBACK: HandleResult
        var permissions = new List<string>();
        permissions.Add("public_profile");
        permissions.Add("email");
        permissions.Add("user_friends");
        FB.LogInWithReadPermissions(permissions, HandleResult);
    }

    private void OnInitComplete()
    {
        Debug.Log("Success - Check log for details");
        Debug.Log("Success Response: OnInitComplete Called");
        string logMessage = string.Format(
            "OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'",
            FB.IsLoggedIn,
            FB.IsInitialized
        );
        Debug.Log(logMessage);
        if (AccessToken.CurrentAccessToken != null)
        {
            Debug.Log(AccessToken.CurrentAccessToken.ToString());
        }
    }

    public bool IsLoggedIn
    {
        get
        {
            return FB.IsLoggedIn;
        }
    }

    public string LoggedInID
    {
        get
        {
            // Depends on a current access token existing, as after a successful login.
            return AccessToken.CurrentAccessToken.UserId;
        }
    }

    private void OnHideUnity(bool isGameShown)
    {

    }

    protected void HandleResult(IResult result)
    {
        // An error or a cancelled dialog both report false; any other result reports true.
        if (!String.IsNullOrEmpty(result.Error) || result.Cancelled)
        {
            m_loginCallback(false);
        }
        else
        {
            m_loginCallback(true);
        }
    }
}
