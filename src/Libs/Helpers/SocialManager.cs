/*
 * Wraps Unity's Social API, with a Facebook platform installed at Start, to sign the local user
 * in, load a friends-only leaderboard and build a player profile holding the user's score and a
 * list of friend profiles. Authenticate either starts a login or, when already signed in, reloads
 * friend scores if the cached load is stale or has no score. HandleAuthenticated and
 * HandleScoreLoaded then raise EventAuthenticated and EventScoreLoaded. Subclasses supply the
 * leaderboard id and decide how the current score is reported. A failed report sets a PlayerPrefs
 * flag so the score is sent again after the next successful score load.
 */
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using System;

using Facebook;


public abstract class SocialManager<T> : Manager<T> where T : SocialManager<T>
{
    public Action<bool> EventScoreLoaded;
    public Action<bool> EventAuthenticated;   

    /// <summary>
    /// PlayerPrefs flag: 1 means the last score report failed and should be retried, 0 means it
    /// succeeded.
    /// </summary>
    private static readonly string PendingScoreSubmitSaveKey = "PendingScoreSubmitSaveKeyNew";
               
    private ILeaderboard _highScore;

    public UserProfile PlayerProfile { get; private set; }

    public bool AuthenticationTried { get; private set; }

	[SerializeField]
	private float _friendsExipireInSeconds = 60.0f;
	/// <summary>
	/// Time.time of the last LoadFriendsScore call; 0 means never loaded, which Authenticate treats
	/// as stale.
	/// </summary>
	private float _friendsLoadedTime = 0.0f;
    
    private void Start() {
        // Needs to run before Authenticate so that Social calls go through the Facebook platform.
        Social.Active = new FacebookPlatform();
        AuthenticationTried = false;
    }

    public void Authenticate()
    {
        // If the user is authenticated but PlayerProfile is null, neither branch runs and no event
        // fires.
        if (!Social.localUser.authenticated)
        {
            Debug.Log("not authenticated");
            Social.localUser.Authenticate(HandleAuthenticated);
        }
        else if(PlayerProfile != null)
        {
            Debug.Log("authenticated");
            if (EventAuthenticated != null)
            {
                EventAuthenticated(true);
            }

			float expireTime = Time.time - _friendsLoadedTime;
			// Reloads when friend scores were never loaded (time below 0.1), are older than
			// _friendsExipireInSeconds, or no score is cached. For example, loaded at 10s, now
			// 75s, expiry 60s gives 65 > 60, so it reloads; otherwise the cached friends are
			// reused and EventScoreLoaded(true) fires at once.
			if ( _friendsLoadedTime < 0.1f ||
			     expireTime > _friendsExipireInSeconds ||
			     PlayerProfile.Score == null ) {
				LoadFriendsScore();
			} else {
				if ( EventScoreLoaded != null ) {
					EventScoreLoaded( true );
				}
			}
        }
    }

    public void DeAuthenticate()
    {
        if (FB.IsLoggedIn) {
            AuthenticationTried = true;
            PlayerProfile = null; 
            FB.Logout();
        }
    }

    public bool IsAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    protected abstract string RequestDefaultLeaderboard();

    protected abstract void ReportCurrentScore(bool pending);

    public void ReportScore()
    {
        if(Social.localUser.authenticated)
        {
            ReportCurrentScore(false);
        }
    }

    void ReportPendingScore()
    {
        // Resends only when HandleScoreReported recorded a failure, passing true so the subclass
        // knows this is a retry.
        if (PlayerPrefs.GetInt(PendingScoreSubmitSaveKey, 0) == 1)
        {
            ReportCurrentScore(true);
        }
    }

    private string[] GetUsersId() {
        // The local user's id goes at index 0, then each friend's id, so the length is the friend
        // count plus one.
        string[] ids = new string[Social.localUser.friends.Length + 1];
        int index = 0;
        ids[index++] = Social.localUser.id;
        foreach (IUserProfile user in Social.localUser.friends) {
            ids[index++] = user.id;
        }
        return ids;
    }

    protected void ReportScore(string leaderboardId, long score)
    {
        // The report completes asynchronously, but the cached score is updated immediately
        // whatever the outcome; only the pending flag records success or failure.
        Social.ReportScore(score, leaderboardId, HandleScoreReported);

        if(PlayerProfile != null && PlayerProfile.Score != null) {
            PlayerProfile.Score.value = score;
        }
    }

    private void HandleAuthenticated(bool success)
    {
        // AuthenticationTried is set only on failure here; a successful login leaves it unchanged.
        if(!success) {
            AuthenticationTried = true;
        }

        if (success)
        {
            // An existing profile is reused so its Friends list object survives; only the
            // underlying Social profile is swapped.
            if (PlayerProfile == null) {
                PlayerProfile = new UserProfile(Social.localUser);
            } else {
                PlayerProfile.Profile = Social.localUser;
            }
            PlayerProfile.HasProfilePhoto = HasProfilePhoto(PlayerProfile);
            LoadFriendsScore();
        }
        else
        {
            if (PlayerProfile != null) {
                PlayerProfile = null;
            }
        }
        if (EventAuthenticated != null)
        {
            EventAuthenticated(success);
        }
    }

    void LoadFriendsScore()
    {
		_friendsLoadedTime = Time.time;
        _highScore = Social.CreateLeaderboard();
        _highScore.id = RequestDefaultLeaderboard();
        _highScore.userScope = UserScope.FriendsOnly;
        _highScore.LoadScores(HandleScoreLoaded);
    }

    private void HandleScoreLoaded(bool success)
    {
        if (PlayerProfile == null)
        {
            Debug.LogWarning("This shoud never happen");
            if (EventScoreLoaded != null)
            {
                EventScoreLoaded(false);
            }
            return;
        }

        // Friends are cleared before success is checked, so any failed or empty load leaves the
        // list empty.
        PlayerProfile.Friends.Clear();

        if (success)
        {
            if(_highScore == null || _highScore.localUserScore == null || PlayerProfile == null)
            { 
                Debug.LogError("_highScore " + _highScore +" PlayerProfile " + PlayerProfile);
                if (EventScoreLoaded != null)
                {
                    EventScoreLoaded(false);
                }
                return;
            }

            // The cached score is replaced only for a non-negative value, and only then is a
            // pending report retried.
            if (_highScore.localUserScore.value >= 0 && PlayerProfile != null)
            {
                PlayerProfile.Score = _highScore.localUserScore;
                ReportPendingScore();
            }

            string[] userIDs = new string[_highScore.scores.Length];
            for (int i = 0; i < _highScore.scores.Length; i++)
            {
                userIDs[i] = _highScore.scores[i].userID;
            }

            // With no friends, EventScoreLoaded(false) fires even though the user's own score was
            // loaded above.
            if(Social.localUser.friends == null || Social.localUser.friends.Length == 0)
            {
                if (EventScoreLoaded != null)
                {
                    EventScoreLoaded(false);
                }
                return;
            }

            // Each leaderboard score is matched to the first friend with the same id; scores
            // matching no friend are skipped, and Friends follows leaderboard order.
            foreach (IScore score in _highScore.scores)
            {
                foreach (IUserProfile user in Social.localUser.friends)
                {
                    if (score.userID == user.id)
                    {
                        UserProfile profile = new UserProfile(user, score);
                        profile.HasProfilePhoto = HasProfilePhoto(profile);
                        PlayerProfile.Friends.Add(profile);
                        break;
                    }
                }
            }


            if (EventScoreLoaded != null)
            {
                EventScoreLoaded(true);
            }
        }
        else if (EventScoreLoaded != null)
        {
            EventScoreLoaded(false);
        }
    }

    void HandleScoreReported(bool success)
    {
        // Saved right away so the retry flag persists even if the app closes before the next load.
        PlayerPrefs.SetInt(PendingScoreSubmitSaveKey, success ? 0 : 1);
        PlayerPrefs.Save();
    }

    public void ShowLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// A photo counts as present when any pixel differs from Color.clear, so a fully transparent
    /// image counts as none; a null profile returns false.
    /// </summary>
    bool HasProfilePhoto(UserProfile userProfile) {
        if(userProfile != null) {
            Color[] pixels = userProfile.Profile.image.GetPixels();
            foreach (Color color in pixels) {
                if (color != Color.clear) {
                    return true;
                }
            }
        }
        return false;
    }
}

/// <summary>
/// Pairs a Social user profile with an optional score and a friend list; every constructor creates
/// an empty Friends list, so it is never null.
/// </summary>
public class UserProfile
{
    public UserProfile()
    {
        Friends = new List<UserProfile>();
    }
    public UserProfile(IUserProfile profile)
        : this()
    {
        Profile = profile;
    }
    public UserProfile(IUserProfile profile, IScore score)
        : this()
    {
        Profile = profile;
        Score = score;
    }

    public IUserProfile Profile { get; set; }
    public IScore Score { get; set; }
    public List<UserProfile> Friends { get; private set; }

    public bool HasProfilePhoto { get; set; }
}
