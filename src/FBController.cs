/*
 * Wraps the Facebook SDK in one persistent instance, which initializes the SDK once and survives
 * scene loads. Login asks for the friends permission, stores the user id under facebook_id and
 * reports the result through a callback. CheckLeaderboardPermission is the shared test, used by
 * Login and GetFriendIds, for being logged in with user_friends granted. GetFriendIds reads friend
 * ids from the Graph API, and ShareScore posts a feed share with the score.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FBController : MonoBehaviour
{
    public static FBController instance;

    public delegate void LoginCallback(bool success);
    public delegate void GetFriendIdsCallback(bool success, List<string> ids);

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);

            // Initialize FB SDK
            FB.Init();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    #region Login / Logout Methods

    public void Login(LoginCallback callback)
    {
        // When already logged in with the permission, this succeeds at once without a new login
        // dialog.
        if (CheckLeaderboardPermission())
        {
            callback(true);
        }
        else
        {
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, delegate (ILoginResult loginResult)
            {
                // Success needs both no cancellation and no error. The user id is saved before the
                // callback, so the leaderboard's stored-id check then passes.
                if (!loginResult.Cancelled && loginResult.Error == null)
                {
                    // Login success
                    string id = loginResult.AccessToken.UserId;
                    ZPlayerPrefs.SetString("facebook_id", id);
                    callback(true);
                }
                else if (loginResult.Cancelled)
                {
                    Debug.Log("Login cancelled!");
                    callback(false);
                }
                else
                {
                    Debug.Log(loginResult.Error);
                    callback(false);
                }
            });
        }
    }

    public void Logout()
    {
        FB.LogOut();
    }

    #endregion

    #region Leaderboard Requests

    public bool CheckLeaderboardPermission()
    {
        // Without a login there is no current token to inspect, so this check comes first.
        if (!FB.IsLoggedIn)
        {
            return false;
        }

        bool hasLeaderboardPermission = false;
        // Only user_friends counts, so a token granting public_profile alone returns false.
        foreach (string perm in AccessToken.CurrentAccessToken.Permissions)
        {
            if (perm.Equals("user_friends"))
            {
                hasLeaderboardPermission = true;
                break;
            }
        }

        return hasLeaderboardPermission;
    }

    public void ShareScore(int score, string url)
    {
        string title = "The Multitasker";
        string description = "I scored " + score + "! No one is better at multitasking than I am!";

        FB.FeedShare(string.Empty, new Uri(url), title,
            description, string.Empty, new Uri(
                "http://www.lorrirel.example/multitasker/img/multitasker-logo.png"),
            string.Empty, null);
    }

    public void GetFriendIds(GetFriendIdsCallback callback)
    {
        if (!CheckLeaderboardPermission())
        {
            callback(false, null);
            return;
        }

        string userId = AccessToken.CurrentAccessToken.UserId;
        // Asks for up to 5000 friends in a single request, and only this first response is parsed.
        string query = string.Format("/{0}/friends?limit=5000", userId);
        FB.API(query, HttpMethod.GET, result =>
        {
            if (!result.Cancelled && result.Error == null)
            {
                List<string> ids = new List<string>();
                // Each entry in the data array is a dictionary whose id string is collected. The
                // callback gets the whole list only on success, and false with null otherwise.
                foreach (Dictionary<string, object> data in (List<object>)result.ResultDictionary["data"])
                {
                    ids.Add((string)data["id"]);
                }
                callback(true, ids);
            }
            else
            {
                Debug.Log(result.Error);
                callback(false, null);
            }
        }, new Dictionary<string, string>());
    }

    #endregion
}
