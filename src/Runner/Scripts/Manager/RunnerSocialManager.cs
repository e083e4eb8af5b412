/*
 * Supplies the runner game's defaults to the shared social manager: the leaderboard id, the
 * current score to report, and a default profile image. It also finds the friend just above a
 * given score, checks whether the server score differs from the local score, and opens Facebook's
 * invite dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using System;

using Facebook;

public class RunnerSocialManager : SocialManager<RunnerSocialManager>
{
    [SerializeField]
    private Texture2D _defaultProfileImage;
    public Texture2D DefaultProfileImage {
        get { return _defaultProfileImage; }
    }

    [SerializeField]
    private string _inviteMessage = "Lets Play ninja";

    [SerializeField]
    private string _inviteTitle = "Ninja";

    public bool ScoreMismatchPopupDisplayed { get; set; }

    protected override string RequestDefaultLeaderboard ()
    {
        return "ninjarunfree_highscores";
    }
    
    /// <summary>
    /// Reports the app profile's score to the default leaderboard; pending is not used.
    /// </summary>
    protected override void ReportCurrentScore (bool pending)
    {
        ReportScore(RequestDefaultLeaderboard(), Singleton<RunnerApp>.Instance.PlayerProfile.Score);
    }

    /// <summary>
    /// Walks Friends in stored order until it finds the first score at or below the given score,
    /// then returns the friend just before it. With friends at 300, 200 and 100, a score of 150
    /// returns the 200 friend and 500 returns null. A score of 50 returns the last friend, at 100.
    /// </summary>
    public UserProfile FindNextRankedFriend(int score) {
        if( PlayerProfile.Friends.Count > 0 ) {
            int index = 0;
            for (int i = 0; i < PlayerProfile.Friends.Count; i++ ) {
                if(PlayerProfile.Friends[i].Score.value <= score) {
                    index = i - 1;
                    break;
                }
                index = i;
            }
            if(index >= 0) {
                return PlayerProfile.Friends[index];
            }
        }
        return null;
    }

    public bool ScoreConflict()
    {   
        // True only when a server score exists and differs from the app's locally stored score.
        return PlayerProfile != null && PlayerProfile.Score != null && PlayerProfile.Score.value != Singleton<RunnerApp>.Instance.PlayerProfile.Score;
    }

    public void ShowInviteFriends(Action<int> callback)
    {
        // If the player is not logged in, no dialog opens and callback is never called.
        if (FB.IsLoggedIn)
        {
            // Only friends who do not use the app are offered, up to 40 recipients. The callback
            // gets the number of entries in the response's "to" list, or 0 on an error or when
            // that list is missing.
            FB.AppRequest(
                message: Localization.Localize(_inviteMessage),
                filters: "[\"app_non_users\"]",
                maxRecipients: 40,
                data : "{}",
                title: Localization.Localize(_inviteTitle),
                callback: result => {  
                    Debug.Log("invite result: " + result.Text);
                    if ( String.IsNullOrEmpty( result.Error ) ) {
                        Dictionary<string, object> dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
                        IList to = null;
                        if (dict != null && dict.ContainsKey("to")) {
                            to = dict["to"] as IList;
                        }
                        if (to != null) {
                            int count = to.Count;
                            Debug.Log("invited: " + count);
                            callback( count );
                        } else {
                            callback(0);
                        }
                    } else {
                        callback( 0 );
                    }
                }
                );
        }
    }

}
