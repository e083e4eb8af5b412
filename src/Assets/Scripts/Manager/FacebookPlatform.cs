/*
 * Wraps the Facebook SDK as a Unity ISocialPlatform that signs the player in, loads profiles,
 * friends and pictures, and builds a friends-only leaderboard whose scores come from a separate
 * ranking service. Authenticate starts a chain of calls: SDK init or login, then LoadUserInfo,
 * then DownloadProfilePicture. That chain ends by calling the one stored _callback. The nested
 * leaderboard, local user and score types hold data and pass their requests back to this platform.
 * LoadScores first loads friends, then queries rankings for the player and friends, ranks the
 * results and caches the player's own score. ReportScore uses that cached score to skip lower
 * reports.
 */
using System; // Action
using System.Collections.Generic; // Dictionary and List
using System.Collections; // IList

using UnityEngine; // Texture2D and Debug
using UnityEngine.SocialPlatforms; // Various interfaces
using Facebook; // FB and all custom types needed by FB
using Facebook.MiniJSON; // Json


/// <summary>
/// Achievements, the built-in UIs, the string-keyed LoadScores, and several profile and score
/// properties throw NotSupportedException.
/// </summary>
public class FacebookPlatform : ISocialPlatform
{
    /// <summary>
    /// Authenticated stays false until the profile-picture step of sign-in has run.
    /// </summary>
    public FacebookPlatform() {
        _profilePictureDownloaded = false;
        _localUser = new FBLocalUser(this);
		_gameRanking = new GameRanking( RankingBaseUrl );
    }
    private static readonly string RankingBaseUrl = "http://ranking-api.example/api/v1/";
    private void OnLogin(FBResult result)
    {
        Debug.Log("OnLogin");
        LoadUserInfo();
    }

    /// <summary>
    /// FB.Init does not prompt for login here: a user who is not already logged in gets false, and
    /// a later Authenticate call takes the FB.Login path because _inited is now true.
    /// </summary>
    private void OnInitComplete()
    {
        Debug.Log("OnInitComplete " + FB.IsLoggedIn);
        _inited = true;
        if (FB.IsLoggedIn) {
            LoadUserInfo();
        }
        else {
            _callback(false);
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    /// <summary>
    /// Every exit calls _callback exactly once, with false on any SDK or JSON error and true only
    /// after the picture step.
    /// </summary>
    private void LoadUserInfo()
    {
        Debug.Log("login complete " + FB.IsLoggedIn);
        
        // This should never happen
        if (!FB.IsLoggedIn) {
            _callback(false);
            return;
        }

        FB.API("me?fields=id,name", HttpMethod.GET, (FBResult result) =>
        {
            if (!String.IsNullOrEmpty(result.Error)) {
                _callback(false);
                return;
            }

            Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
            if (dict.ContainsKey("error")) {
                _callback(false);
                return;
            }
            
            _localUser.SetId(dict["id"].ToString());
            _localUser.SetUserName(dict["name"].ToString());
            // The flag is set and true is reported even when the picture failed, because
            // DownloadProfilePicture then leaves a placeholder image.
            DownloadProfilePicture(_localUser, (bool success) =>
            {
                _profilePictureDownloaded = true;
                _callback(true);
            });
        });
    }

    public bool Authenticated() {
        return _profilePictureDownloaded && FB.IsLoggedIn;
    }

    /// <summary>
    /// Always sets an image on the profile before calling back, so callers can read image without a
    /// null check; the bool only says whether the real picture arrived.
    /// </summary>
    private void DownloadProfilePicture(FBUserProfile profile, Action<bool> callback) {
        string uri = String.Format("http://graph.facebook.com/{0}/picture?type=square", profile.id);
        FacebookBehaviourHelper.Instance.Download(uri, (WWW www) =>
        {
            if ((www.error == null) && (www.texture != null)) {
                profile.SetImage(www.texture);
                callback(true);
            }
            else {
                // On failure the profile gets a blank 32x32 texture in place of the picture.
                profile.SetImage(new Texture2D(32, 32, TextureFormat.ARGB32, false));
                callback(false);
            }
        });
    }

    /// <summary>
    /// Accepts only non-empty strings of ASCII digits; "123" passes, "12a" and "" fail.
    /// </summary>
    private static bool IsNumericId(string userId) {
        if (String.IsNullOrEmpty(userId)) {
            return false;
        }
        foreach (char c in userId) {
            if (c < '0' || c > '9') {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Ids that are not purely numeric are dropped before being joined into the FQL IN list, and
    /// spaces become '+' so the query fits in the request path. Yields null on any request or JSON
    /// error.
    /// </summary>
    public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) {
        string apiRequest = "method/fql?q=SELECT uid, name FROM user WHERE uid IN (" + string.Join(",", Array.FindAll(userIDs, IsNumericId)) + ")";
        apiRequest = apiRequest.Replace(' ', '+');
        FB.API(apiRequest, HttpMethod.GET, (FBResult result) =>
        {
            if (!String.IsNullOrEmpty(result.Error)) {
                callback(null);
                return;
            }

            Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
            if (dict.ContainsKey("error")) {
                callback(null);
                return;
            }
            
            IList data = dict["data"] as IList;
            List<FBUserProfile> users = new List<FBUserProfile>(data.Count);
            // Counts down one per finished picture download, so callback fires once, after the
            // last one; an empty result set never starts a download and is answered by the check
            // after the loop.
            int imagesToDownload = data.Count;
            foreach (IDictionary entry in data) {
                string id = entry["uid"].ToString();
                string name = entry["name"].ToString();
                // A profile counts as a friend unless its id matches the local user.
                FBUserProfile user = new FBUserProfile(id, name, id != _localUser.id);
                DownloadProfilePicture(user, (bool downloadResult) =>
                {
                    imagesToDownload--;
                    if (imagesToDownload <= 0) {
                        callback(users.ToArray());
                    }
                });
                users.Add(user);
            }
            if (data.Count == 0) {
                callback(users.ToArray());
            }
        });
    }

    public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
        throw new NotSupportedException();
    }

    public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) {
        throw new NotSupportedException();
    }

    public void LoadAchievements(Action<IAchievement[]> callback) {
        throw new NotSupportedException();
    }

    public IAchievement CreateAchievement() {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Sends a score only if nothing is cached yet or it beats the cached value; a lower or equal
    /// score reports false without a network call. For example, with 500 cached, 400 is refused and
    /// 600 is sent.
    /// </summary>
    public void ReportScore(long score, string board, Action<bool> callback) {
		if ( _localUser == null ) {
			callback(false);
			return;
		}
		if ( ( _localUserScore == null ) || ( score > _localUserScore.value ) ) {
            _gameRanking.SendFacebookUserScore( _localUser.id, (int)score, ( bool success ) => {
				if ( success ) {
					if ( _localUserScore == null ) {
						// A score created here gets rank 1 as a placeholder; LoadScores replaces
						// it with the real rank.
						_localUserScore = new FBScore(this, _localUser.id, /* rank */ 1, score);
					}
					_localUserScore.value = score;
					_localUserScore.leaderboardID = board;
				}
				callback( success );
			});
		} else {
			callback(false);
		}
    }

    public void LoadScores(string leaderboardID, Action<IScore[]> callback) {
        throw new NotSupportedException();
    }

    public ILeaderboard CreateLeaderboard() {
        return new FBLeaderBoard(this);
    }

    public void ShowAchievementsUI() {
        throw new NotSupportedException();
    }

    public void ShowLeaderboardUI() {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Each branch stores callback in _callback before starting async work, because OnInitComplete,
    /// OnLogin and LoadUserInfo all report through that shared field.
    /// </summary>
    public void Authenticate(ILocalUser user, Action<bool> callback) {
        if (!_inited) {
            Debug.Log("initializing");
            _callback = callback;
            FB.Init(OnInitComplete, OnHideUnity);
        }
        else if (FB.IsLoggedIn) {
            Debug.Log("already logged in");
            _callback = callback;
            LoadUserInfo();
        }
        else {
            Debug.Log("log in");
            _callback = callback;
            FB.Login("user_friends", OnLogin);
        }
    }

    /// <summary>
    /// The FQL query returns only friends who also use the app. The callback reports true after
    /// every picture download has finished, or right away when there are none.
    /// </summary>
    public void LoadFriends(ILocalUser user, Action<bool> callback) {
        FB.API("method/fql?q=SELECT+uid,name+FROM+user+WHERE+is_app_user+AND+uid+IN+(SELECT+uid2+FROM+friend+WHERE+uid1+=+me())", HttpMethod.GET, (FBResult result) =>
        {
            if (!String.IsNullOrEmpty(result.Error)) {
                callback(false);
                return;
            }

            Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
            if (dict.ContainsKey("error")) {
                callback(false);
                return;
            }
            
            IList data = dict["data"] as IList;
            List<FBUserProfile> friends = new List<FBUserProfile>(data.Count);
            int imagesToDownload = data.Count;
            foreach (IDictionary entry in data) {
                string id = entry["uid"].ToString();
                string name = entry["name"].ToString();
                FBUserProfile friend = new FBUserProfile(id, name, id != _localUser.id);
                DownloadProfilePicture(friend, (bool downloadResult) =>
                {
                    imagesToDownload--;
                    if (imagesToDownload <= 0) {
                        callback(true);
                    }
                });
                friends.Add(friend);
            }
            
            // Friends are stored right after the downloads start, so friends is filled in before
            // all their images have arrived.
            _localUser.SetFriends(friends.ToArray());
            if (data.Count == 0) {
                callback(true);
            }
        });
    }

    /// <summary>
    /// Puts the local user's id first, then one id per friend, in an array one longer than the
    /// friend list; friends must already be loaded.
    /// </summary>
    private string[] GetMeAndFriendsId() {
        string[] ids = new string[_localUser.friends.Length + 1];
        int index = 0;
        ids[index++] = _localUser.id;
        foreach (IUserProfile friend in _localUser.friends) {
            ids[index++] = friend.id;
        }
        return ids;
    }

    /// <summary>
    /// Loads friends first, then asks the ranking service for everyone's score. The scores are
    /// sorted high to low and ranked from 1, then cut to the board's range. Finally they are handed
    /// to the board together with the player's own score.
    /// </summary>
    public void LoadScores(ILeaderboard board, Action<bool> callback) {
        FBLeaderBoard fbBoard = board as FBLeaderBoard;
        if (fbBoard == null) {
            throw new NotSupportedException();
        }
        if (fbBoard.userScope != UserScope.FriendsOnly) {
            throw new NotSupportedException();
        }
        fbBoard.SetLoading(true);
        _localUser.LoadFriends((bool success) =>
        {
            if (!success) {
                fbBoard.SetLoading(false);
                callback(false);
                return;
            }
            
            _gameRanking.QueryFacebookUserList( GetMeAndFriendsId(), ( GameRanking.User[] users ) => {
                fbBoard.SetLoading(false);
                if (( users == null ) || ( users.Length == 0 )) {
                    callback(false);
                    return;
                }
                string[] userFilter = fbBoard.GetFilterUserIds();
                Range range = fbBoard.range;
                List<FBScore> scores = new List<FBScore>(users.Length);
                foreach (var user in users) {
                    string userId = user.FacebookId;
                    int score = user.Score;
                    // A null filter keeps every user; otherwise only listed ids survive.
                    if (userFilter != null) {
                        if (Array.IndexOf(userFilter, userId) == -1) {
                            continue;
                        }
                    }
                    FBScore fbScore = new FBScore(this, userId, /* ranking */ 0, score);
                    fbScore.leaderboardID = fbBoard.id;
                    if (userId == _localUser.id) {
                        _localUserScore = fbScore;
                    }
                    scores.Add(fbScore);
                }
                // Negating CompareTo sorts by value in descending order, so the top score gets
                // rank 1.
                scores.Sort((FBScore x, FBScore y) => {
                    return -x.value.CompareTo(y.value);
                });
                int ranking = 1;
                foreach (FBScore score in scores) {
                    score.SetRank(ranking++);
                }
                // Ranks are assigned before slicing, so they stay global. With 5 scores, from=2
                // and count=2 gives offset 2 and keeps the entries ranked 3 and 4. With from=10,
                // offset clamps to 5 and nothing is kept. With count=0, everything from offset
                // onward is kept.
                int offset = Math.Min(range.from, scores.Count);
                scores = scores.GetRange(offset, range.count > 0 ? Math.Min(range.count, scores.Count - offset) : scores.Count - offset);
                if (_localUserScore == null) {
                    // Not in the rank yet
                    _localUserScore = new FBScore(this, _localUser.id, ranking, 0L);
                    _localUserScore.leaderboardID = fbBoard.id;
                }

                // We need to call SetScores in order to refresh the ranking
                fbBoard.SetScores(scores.ToArray(), _localUserScore);
                callback(true);
            });
        });
    }

    public bool GetLoading(ILeaderboard board) {
        return board.loading;
    }

    public ILocalUser localUser {
        get { return _localUser; }
    }

    /// <summary>
    /// Always friends-only and all-time: setting any other scope throws, and any attempt to set the
    /// time scope throws.
    /// </summary>
    public class FBLeaderBoard : ILeaderboard
    {
        public FBLeaderBoard(FacebookPlatform platform) {
            _platform = platform;
        }

        public void SetScores(FBScore[] scores, FBScore localUserScore) {
            _scores = scores;
            _localUserScore = localUserScore;
        }

        public void SetLoading(bool loading) {
            _loading = loading;
        }

        /// <summary>
        /// A null filter means no filtering in LoadScores.
        /// </summary>
        public string[] GetFilterUserIds() {
            return _filterUserIds;
        }

        public void SetUserFilter(string[] userIDs) {
            _filterUserIds = userIDs;
        }

        public void LoadScores(Action<bool> callback) {
            _platform.LoadScores(this, callback);
        }
        
        public bool loading
        {
            get { return _loading; }
        }

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        public UserScope userScope
        {
            get { return UserScope.FriendsOnly; }
            set {
                if (value != UserScope.FriendsOnly) {
                    throw new NotSupportedException();
                }
            }
        }

        public Range range
        {
            get { return _range; }
            set { _range = value; }
        }

        public TimeScope timeScope
        {
            get { return TimeScope.AllTime; }
            set { throw new NotSupportedException(); }
        }

        public IScore localUserScore
        {
            get { return _localUserScore; }
        }

        /// <summary>
        /// Counts the scores kept after range slicing, and is 0 before any load.
        /// </summary>
        public uint maxRange
        {
            get {
                if (_scores == null) {
                    return 0;
                }
                return (uint)_scores.Length;
            }
        }

        public IScore[] scores
        {
            get { return _scores; }
        }

        public string title
        {
            get { throw new NotSupportedException(); }
        }

        FacebookPlatform _platform;
        string _id;
        string[] _filterUserIds;
        bool _loading;
        Range _range;
        FBScore[] _scores;
        FBScore _localUserScore;
    }

    /// <summary>
    /// Reads authenticated from the platform, so it reflects both login and picture state.
    /// </summary>
    public class FBLocalUser : FBUserProfile, ILocalUser {
        public FBLocalUser(FacebookPlatform platform) {
            _platform = platform;
        }

        public void SetFriends(FBUserProfile[] friends) {
            _friends = friends;
        }

        public void Authenticate(Action<bool> callback)
        {
            _platform.Authenticate(this, callback);
        }

        public void LoadFriends(Action<bool> callback)
        {
            _platform.LoadFriends(this, callback);
        }

        public IUserProfile[] friends
        {
            get { return _friends; }
        }

        public bool authenticated
        {
            get { return _platform.Authenticated(); }
        }

        public bool underage
        {
            get { throw new NotSupportedException(); }
        }

        FacebookPlatform _platform;
        FBUserProfile[] _friends;
    }

    /// <summary>
    /// ReportScore sends this score's value and leaderboard id through the platform, so it is
    /// subject to the same higher-only check.
    /// </summary>
    public class FBScore : IScore {
        public FBScore(FacebookPlatform platform) {
            _platform = platform;
        }
        
        public FBScore(FacebookPlatform platform, string userId, int rank, long value) {
            _platform = platform;
            _userId = userId;
            _rank = rank;
            _value = value;
        }

        public void SetRank(int rank) {
            _rank = rank;
        }

        public void ReportScore(Action<bool> callback)
        {
            _platform.ReportScore(value, _leaderBoardId, callback);
        }

        public string leaderboardID
        {
            get { return _leaderBoardId; }
            set { _leaderBoardId = value; }
        }

        public long value
        {
            get { return _value; }
            set { _value = value; }
        }

        public DateTime date
        {
            get { throw new NotSupportedException(); }
        }

        public string formattedValue
        {
            get { throw new NotSupportedException(); }
        }

        public string userID
        {
            get { return _userId; }
        }

        public int rank
        {
            get { return _rank; }
        }

        FacebookPlatform _platform;
        string _userId;
        int _rank;
        long _value;
        string _leaderBoardId;
    }

    public class FBUserProfile : IUserProfile {
        public FBUserProfile() {
            
        }
        
        public FBUserProfile(string id, string userName, bool isFriend) {
            _id = id;
            _userName = userName;
            _isFriend = isFriend;
        }

        public void SetId(string id) {
            _id = id;
        }
        
        public void SetUserName(string userName) {
            _userName = userName;
        }

        public void SetImage(Texture2D image) {
            _image = image;
        }

        public void SetIsFriend(bool isFriend) {
            _isFriend = isFriend;
        }

        public string userName
        {
            get { return _userName; }
        }

        public string id
        {
            get { return _id; }
        }

        public bool isFriend
        {
            get { return _isFriend; }
        }

        public UserState state
        {
            get { throw new NotSupportedException(); }
        }

        public Texture2D image
        {
            get { return _image; }
        }

        string _userName;
        string _id;
        Texture2D _image;
        bool _isFriend;
    }

    /// <summary>
    /// Only LoadScores and ReportScore change _localUserScore, and it is kept between loads.
    /// _callback holds whichever Authenticate call came last.
    /// </summary>
    FBLocalUser _localUser;
    FBScore _localUserScore;
    Action<bool> _callback;
    bool _inited;
    bool _profilePictureDownloaded;
	GameRanking _gameRanking;
}
