/*
 * Drives one play session of an endless runner scene: it wires the movement, HUD, follower,
 * camera, mission and power-up components together through events in Start, then moves a single
 * CurrentScreen state between Home, Game, Pause, Revive, Result, shop and settings screens. A run
 * starts on a tap from Home (or at once on a restart), ends when the movement controller reports a
 * fatal collision, and goes through the revive window, then an optional mystery-box screen, then
 * the results screen. PlayerPrefs holds the state that outlives a scene: run count, offer
 * schedule, rate-prompt flags and ad limits. Ad limits and rate-prompt texts are refreshed from a
 * downloaded JSON config on start and on every resume. Most calls into the app, sound, social,
 * store and analytics singletons are guarded by a null check on their Instance so the scene can
 * run on its own.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using System;

public class RunnerController : Singleton<RunnerController>
{
    /// <summary>
    /// PlayerPrefs keys. Runs count drives both the rate prompt and the offer schedule. NextOffer
    /// holds the run count at which the next offer appears, and the two index keys walk through the
    /// frequency table and the offer list.
    /// </summary>
    private static readonly string RunsCountSaveKey = "RunsCountSaveKey";
    private static readonly string RateMeSaveKey = "RateMeSaveKey";
    private static readonly string RateAppStartTimeSaveKey = "RateAppStartTimeSaveKey";
    private static readonly string RateMeRunsSaveKey = "RateMeRunsSaveKey";
    private static readonly string SocialLoginPrizeSaveKey = "SocialLoginPrizeSaveKey";
    private static readonly string NextOfferSaveKey = "NextOffer";
    private static readonly string HomeOfferSaveKey = "HomeOffer";
    private static readonly string OfferFrequencyIndexSaveKey = "OfferFrequencyIndex1";
    private static readonly string OfferItemIndexSaveKey = "OfferItemIndex";

    /// <summary>
    /// Interstitial location names passed to Interstitial for caching and showing: one after a run
    /// ends or the app returns on the results screen, one on the home screen.
    /// </summary>
    private static readonly string InterstitialEndgame = "endgameEnterForeground";
    private static readonly string InterstitialHome = "home";

    private static readonly string PrizeGivenLoginSaveKey = "PrizeGivenLoginSaveKey";

    private static readonly string AlternativeStoreFlowEnabledSaveKey = "AlternativeStoreFlowEnabledSaveKey";
    private static readonly string DisableAdsFirstSessionSaveKey = "DisableAdsFirstSessionSaveKey";
    private static readonly string AdsMinimumIntervalSaveKey = "AdsMinimumIntervalSaveKey";
    private static readonly string AdsPerSessionSaveKey = "AdsPerSessionSaveKey";
    private static readonly string DisableAdsFirstRunSaveKey = "DisableAdsFirstRunSaveKey";
    private static readonly string RateItTwoPopupsSaveKey = "RateItTwoPopupsSaveKey";
    /// <summary>
    /// Public so that other classes can read the rate config id that OnRateConfigFileLoaded stores.
    /// </summary>
    public static readonly string RateItConfigIdSaveKey = "RateItConfigIdSaveKey";

    public static readonly string ServerConfigFile = "https://config.example/ninjakidrun/config_android.json";

    /// <summary>
    /// Screen states that gate input and flow; for example taps start a run only in Home, pause
    /// works only in Game or Pause, and coins count toward the run only outside Home and the two
    /// shop states.
    /// </summary>
    public enum ScreenState
    {
        Game,
        Home,
        Pause,
        Settings,
        ShopHome,
        ShopResult,
        Result,
        MisteryBox,
        Revive
    };

    public static readonly string IntroBG = "Intro";
    public static readonly string VillageBG = "Village";

    [SerializeField]
    private InputController _inputController;
    [SerializeField]
    private MovementController _movementController;
    [SerializeField]
    private CharacterLight _characterLight;
    [SerializeField]
    private BlobShadow _characterShadow;
    [SerializeField]
    private LevelController _levelController;
    [SerializeField]
    private GameHudUIController _hudUIController;
    [SerializeField]
    private GamePauseUIController _pauseUIController;
    [SerializeField]
    private GameEndUIController _endGameUIController;
    [SerializeField]
    private StoreUIController _storeUIController;
    [SerializeField]
    private SettingsUIController _settingsUIController;
    [SerializeField]
    private TutorialController _tutorialController;
    [SerializeField]
    private GameStartUIController _gameStartUIController;
    [SerializeField]
    private PowerUpController _powerUpController;
    [SerializeField]
    private PopupController _popupController;

    [SerializeField]
    private CharacterFollower _characterFollower;
    [SerializeField]
    private FollowerAnimationController _followerAnimationController;

    [SerializeField]
    private WaitMessagePopupController _waiMessageController;

    [SerializeField]
    private MisteryBoxUIController _misteryBoxUIController;
    [SerializeField]
    private ReviveUIController _reviveUIController;

    [SerializeField]
    private CurveChanceController _curveChanceController;
    [SerializeField]
    private ServerFileLoader _serverFileLoader;
    [SerializeField]
    private OfferItemUIController _offerItemUIController;
    [SerializeField]
    private AdController _AdController;
    [SerializeField]
    private LeaderboardUIController _leaderboardUIController;
    [SerializeField]
    private string _storeRestorePurchaseSucessTitleTextId;
    [SerializeField]
    private string _storeRestorePurchaseSucessMessageTextId;
    [SerializeField]
    private string _storeRestorePurchaseFailTitleTextId;
    [SerializeField]
    private string _storeRestorePurchaseFailMessageTextId;
    [SerializeField]
    private MissionsController _missionsController;
    [SerializeField]
    private MissionsPopupController _missionsPopupController;

    [SerializeField]
    private PowerUp _powerUpHeadStart;
    [SerializeField]
    private PowerUp _powerUpScoreMultiplier;
    [SerializeField]
    private PowerUp _powerUpInvencible;

    /// <summary>
    /// Per-run state: _canStart is set only after the tap-to-start delay, _loadingScene blocks a
    /// second scene load, _coins and _score are this run's totals and _missionCompleted is cleared
    /// after each results screen.
    /// </summary>
    private bool _paused;
    private bool _canStart;
    private bool _loadingScene;
    private int _coins;
    private int _score;
    private bool _missionCompleted;

    /// <summary>
    /// Power-ups currently bound to the two timed HUD buttons and the persistent fixed button; the
    /// pressed handlers spend from these.
    /// </summary>
    private PowerUp _currentPowerUpOne;
    private PowerUp _currentPowerUpTwo;
    private PowerUp _currentPowerUpFixed;

    [SerializeField]
    private CharacterData _defaultCharacterData;
    /// <summary>
    /// The spawned world character and its two UI copies (pause and end screens); SpawnCharacter
    /// destroys and replaces all three together.
    /// </summary>
    private GameObject _character;
    private GameObject _characterUI1;
    private GameObject _characterUI2;

    [SerializeField]
    private OfferItemData _singleTimeHomeOfferItem;
    [SerializeField]
    private OfferItemData[] _offerItens;
    /// <summary>
    /// Run gaps between offers, consumed in order by SetupNextOffer; once used up, offers come
    /// every 20 runs.
    /// </summary>
    [SerializeField]
    private int[] _offerFrequencyTable;

    /// <summary>
    /// Ad rules loaded from PlayerPrefs in Start and overwritten by the server config; CanShowAd
    /// combines them.
    /// </summary>
    private bool _alternativeStoreFlowEnabled;
    private bool _disableAdsFirstSession;
    private float _adsMinimumInterval;
    private int _adsPerSession;
    private bool _disableAdsFirstRun;

    private bool _processingIAP;

    /// <summary>
    /// Every screen transition goes through this property.
    /// </summary>
    private ScreenState CurrentScreen
    {
        get {
            return _currentScreen;
        }
        set{
            _currentScreen = value;
        }
    }

    private ScreenState _currentScreen;

    public MovementController MovementController
    {
        get {
            return _movementController;
        }
    }

    [SerializeField]
    private string _exitGameTitleTextId;
    [SerializeField]
    private string _exitGameMessageTextId;

    [SerializeField]
    private string scoreAlertPopupTitleTextId = "scoreAlertPopupTitle";
    [SerializeField]
    private string scoreAlertPopupMessageTextId = "scoreAlertPopupMessage";
    [SerializeField]
    private string scoreAlertPopupLeftButtonTextId = "scoreAlertPopupLeftButton";
    [SerializeField]
    private string scoreAlertPopupRightButtonTextId = "scoreAlertPopupRightButton";
    [SerializeField]
    private string _likeAppTitle = "likeAppTitle";
    [SerializeField]
    private string _likeAppText = "likeAppText";
    [SerializeField]
    private string _ratemeTitle = "ratemeTitle";
    [SerializeField]
    private string _ratemeText = "ratemeText";
    [SerializeField]
    private string _gameId = "YOUR_GAME_ID";
    /// <summary>
    /// Run count at which the rate prompt appears when the server config gives no rateItRunsCount.
    /// </summary>
    [SerializeField]
    private int _rateMeRunsCount = 3;
    /// <summary>
    /// Seconds the two timed power-up buttons stay usable after a run starts.
    /// </summary>
    [SerializeField]
    private float _powerUpButtonEnableForSeconds = 5f;
    /// <summary>
    /// Fallback soft-currency prize for the first social login when the config gives none.
    /// </summary>
    [SerializeField]
    private int _socialLoginPrize = 1000;

    /// <summary>
    /// Runs before Start. The offer counter is set up only if no next-offer value was ever saved,
    /// so the schedule survives across scenes and launches, and the endgame interstitial is cached
    /// early so it can be ready when the first run ends.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        Shader.WarmupAllShaders();

        InitOfferCounter();
        PreCacheInterstitial(InterstitialEndgame);
    }

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription, since this is called
    /// from Start and again on every resume; removing a handler that is not subscribed does
    /// nothing.
    /// </summary>
    private void DownloadServerConfigFile()
    {
        if (_serverFileLoader.EventFileLoaded != null)
        {
            _serverFileLoader.EventFileLoaded -= OnRateConfigFileLoaded;
        }
        _serverFileLoader.EventFileLoaded += OnRateConfigFileLoaded;
        _serverFileLoader.LoadNetworkFile(ServerConfigFile);
    }

    /// <summary>
    /// Order matters here: the character is spawned before controllers that read the animator,
    /// settings are read from PlayerPrefs before the config download may overwrite them, and all
    /// event handlers are attached before movement can start.
    /// </summary>
    void Start()
    {
        SpawnCharacter();

        GameTime.Resume();
        _inputController.EventHandleTap += HandleTap;

        // PlayerPrefs defaults used until a config is received: store flow off, ads off in the
        // first session, 3600 s between ads, 1 ad per session, first-run ads allowed.
        _alternativeStoreFlowEnabled = PlayerPrefs.GetInt(AlternativeStoreFlowEnabledSaveKey, 0) == 1;
        _disableAdsFirstSession = PlayerPrefs.GetInt(DisableAdsFirstSessionSaveKey, 1) == 1;
        _adsMinimumInterval = PlayerPrefs.GetFloat(AdsMinimumIntervalSaveKey, 3600);
        _adsPerSession = PlayerPrefs.GetInt(AdsPerSessionSaveKey, 1);
        _disableAdsFirstRun = PlayerPrefs.GetInt(DisableAdsFirstRunSaveKey, 0) == 1;

        _movementController.EventLookBehind += OnLookBehind;
        _movementController.EventRunStart += OnRun;
        _movementController.EventIgnoreSideColision += OnIgnoreSideColision;
        _movementController.EventBackTolane += OnBackTolane;
        _movementController.EventIgnoreFrontColision += OnIgnoreFrontColision;
        _movementController.EventFrontCollision += OnFrontCollision;
        _movementController.EventCollectCoin += OnCollectCoin;

        CharacterCamera characterCamera = Camera.main.GetComponent<CharacterCamera>();

        if (characterCamera != null)
        {
            _movementController.EventIgnoreSideColision += characterCamera.OnIgnoreSideColision;
            _movementController.EventBackTolane += characterCamera.OnBackTolane;
            _movementController.EventIgnoreFrontColision += characterCamera.OnIgnoreFrontColision;
            _movementController.EventFrontCollision += characterCamera.OnFrontCollision;
            _movementController.EventLookBehind += characterCamera.OnRunStart;
            _movementController.EventJump += characterCamera.OnJump;
            _movementController.EventLand += characterCamera.OnLand;
            _movementController.EventFalling += characterCamera.OnFalling;
            _movementController.EventLifeChanged += characterCamera.OnLifeChanged;
            _movementController.EventFlyStart += characterCamera.OnFlyStart;
            _movementController.EventFlyEnd += characterCamera.OnFlyEnd;
        }

        _movementController.EventRunStart += _characterLight.OnRunStart;
        // Plain assignment, not +=, so this controller is the single provider of the empty-chunk
        // position.
        _movementController.EventRetriveEmptyChunkPosition = OnRetriveEmptyChunk;

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.PlayerProfile.EventSoftCurrencyChanged += OnCoinsChanged;
        }

        // Input stays off until OnRun, which the movement controller raises when the run begins.
        _movementController.DisableInput(true);

        _reviveUIController.EventRevive += OnRevive;
        _reviveUIController.EventReviveContinue += OnReviveContinue;

        _hudUIController.Init(_movementController.Lifes, _movementController.MaxLifes);
        _movementController.EventLifeChanged += _hudUIController.OnLifeChanged;

        _powerUpController.EventPowerUpTimeChange += _hudUIController.OnPowerUpTimeChange;
        _powerUpController.EventSingleUsePowerUpUsed += _hudUIController.OnSingleUsePowerUpUsed;
        _powerUpController.EventTimeBasedPowerUpEnded += _hudUIController.OnTimeBasedPowerUpEnded;
        _powerUpController.EventTimeBasedPowerUpUsed += _hudUIController.OnTimeBasedPowerUpUsed;
        _powerUpController.EventTimeBasedPowerUpUsed += _missionsController.OnUsedPowerUp;

        _movementController.EventLifeChanged += _characterFollower.OnLifeChanged;
        _movementController.EventRunStart += _characterFollower.OnRunStart;
        _movementController.EventRevive += _characterFollower.OnRevive;
        _movementController.EventFlyStart += _characterFollower.OnFlyStart;
        _movementController.EventFlyEnd += _characterFollower.OnFlyEnd;

        _movementController.EventStrafeStart += _followerAnimationController.OnStrafeStart;
        _movementController.EventStrafeFinish += _followerAnimationController.OnStrafeFinish;
        _movementController.EventJump += _followerAnimationController.OnJump;
        _movementController.EventLand += _followerAnimationController.OnLand;
        _movementController.EventRunStart += _followerAnimationController.OnRunStart;
        _movementController.EventFalling += _followerAnimationController.OnFalling;
        _movementController.EventLifeChanged += _followerAnimationController.OnLifeChanged;
        _movementController.EventRevive += _followerAnimationController.OnRevive;

        _movementController.EventJump += _missionsController.OnPlayerJump;
        _movementController.EventStrafeStart += _missionsController.OnPlayerDodge;
        _movementController.EventThrowing += _missionsController.OnPlayerShoot;
        _movementController.EventSlideStart += _missionsController.OnPlayerSlide;
        _movementController.EventCollectCoin += _missionsController.OnCollectedCoin;
        _movementController.EventScore += _missionsController.OnScoreAdded;

        _movementController.EventPlayAgainChunkStart += OnPlayAgainChunkStart;

        _missionsController.MissionCompleted += OnMissionComplete;
        _missionsController.MissionCompleted += _hudUIController.OnMissionComplete;
        _missionsController.MissionSetCompleted += _hudUIController.OnMissionSetComplete;
        if (NinjaAnalyticsManager.Instance != null)
        {
            _missionsController.MissionSetCompleted += NinjaAnalyticsManager.Instance.MissionSetCompleted;
        }

        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.BoughtItem += OnStoreManagerBoughtItem;
        }

        _movementController.ScoreMultiplierChanged += _hudUIController.OnScoreMultiplierChanged;
        // While flying the level controller is switched to flying mode; on landing it inserts a
        // landing chunk, flashes the screen and hides coins in the chunks about to appear.
        _movementController.EventFlyStart += delegate
        {
            _levelController.FlyingMode = true;
        };
        _movementController.EventFlyEnd += delegate
        {
            _levelController.FlyingMode = false;
            _levelController.InsertLandZoneChunk();
            _hudUIController.FlashScreen(.5f);
            ClearCoins(_levelController.NextVisibleChunks());
        };

        if (RunnerApp.Instance != null)
        {
            _hudUIController.OnScoreMultiplierChanged(RunnerApp.Instance.PlayerProfile.ScoreMultiplier, 1f);
        }
        else
        {
            _hudUIController.OnScoreMultiplierChanged(1f, 1f);
        }
        // Seeds _score from the movement controller so Update only pushes real changes to the HUD.
        _score = (int)(_movementController.Score);

        CurrentScreen = ScreenState.Home;

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBGM(VillageBG, 0f, true);
            SoundManager.Instance.SetBGMVolume(.1f);
        }

        // A restart skips the home screen: music volume is restored and the run starts at once in
        // Game state. A normal entry downloads the config, arms tap-to-start after 1.5 s and tries
        // the home interstitial after 1.6 s.
        if (RunnerApp.Instance != null)
        {
            if (RunnerApp.Instance.IsRestart())
            {
                SoundManager.Instance.RestoreBGMVolume();
                if (NinjaAnalyticsManager.Instance != null)
                {
                    NinjaAnalyticsManager.Instance.RunStart(true);
                }
                _movementController.StartMovement();
                CurrentScreen = ScreenState.Game;
            }
            else
            {
                DownloadServerConfigFile();
                StartCoroutine(TapToStart());
                StartCoroutine(ShowInterstitial(InterstitialHome, 1.6f));
            }
        }
        else
        {
            StartCoroutine(TapToStart());
        }

        if (RunnerSocialManager.Instance != null)
        {
            RunnerSocialManager.Instance.EventAuthenticated += OnAuthenticated;
            RunnerSocialManager.Instance.EventScoreLoaded += OnEventScoreLoaded;

            // Authentication is attempted if it was never tried or the user is already signed in;
            // after a failed or declined attempt the failure path runs directly so the login
            // button is shown without asking again.
            if (RunnerSocialManager.Instance.AuthenticationTried == false || RunnerSocialManager.Instance.IsAuthenticated())
            {
                RunnerSocialManager.Instance.Authenticate();
            }
            else
            {
                OnAuthenticated(false);
            }
        }
    }

    /// <summary>
    /// Hides the login button and starts sign-in 0.1 s later through Invoke by method name; the
    /// check at 5 s shows the button again if sign-in has not completed by then.
    /// </summary>
    private void FacebookLogIn()
    {
        if (RunnerSocialManager.Instance != null)
        {
            _gameStartUIController.HideFBLoginButton();
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.UserSocialTryAuthenticate("Home");
            }

            Invoke("AuthenticateSocial", 0.1f);
            Invoke("CheckFacebookLoggedIn", 5f);
        }
    }

    private void AuthenticateSocial()
    {
        Debug.Log("AuthenticateSocial");
        RunnerSocialManager.Instance.Authenticate();
    }

    /// <summary>
    /// After signing out, the login check is re-armed at 2 s, replacing any pending check so only
    /// one runs.
    /// </summary>
    private void FacebookLogOut()
    {
        if (RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.IsAuthenticated())
        {
            RunnerSocialManager.Instance.DeAuthenticate();
            _gameStartUIController.ShowFBLoginButton();
            _gameStartUIController.ShowProfileImage(false);
            CancelInvoke("CheckFacebookLoggedIn");
            Invoke("CheckFacebookLoggedIn", 2f);
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.UserSocialLogout();
            }
        }
    }

    private void FacebookInvite()
    {
        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.UserSocialTryInviteFriends("Home");
        }
        if (RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.IsAuthenticated())
        {
            // The callback receives the number of friends invited; 0 is reported as a canceled
            // invite, any other count as that many invites.
            RunnerSocialManager.Instance.ShowInviteFriends((int invited) =>
            {
                if (invited == 0)
                {
                    if (NinjaAnalyticsManager.Instance != null)
                    {
                        NinjaAnalyticsManager.Instance.UserSocialFriendsInviteCanceled("Home");
                    }
                }
                else
                {
                    if (NinjaAnalyticsManager.Instance != null)
                    {
                        NinjaAnalyticsManager.Instance.UserSocialFriendsInvited(invited, "Home");
                    }
                }
            });
        }
    }

    /// <summary>
    /// Shows an offer after a delay so it lands on top of the screen that opened it.
    /// </summary>
    IEnumerator ShowOfferItem(OfferItemData offerItem, float delay)
    {
        yield return new WaitForSeconds(delay);

        _offerItemUIController.Show(offerItem);
    }

    /// <summary>
    /// Does nothing without the app singleton. After the delay, an ad is shown only if CanShowAd
    /// allows it and one is cached; showing records the time and bumps the session count that
    /// CanShowAd reads. The location is re-cached whether or not an ad was shown.
    /// </summary>
    IEnumerator ShowInterstitial(string location, float delay)
    {
        if (RunnerApp.Instance != null)
        {
            yield return new WaitForSeconds(delay);

            if (CanShowAd() && Interstitial.HasCachedInterstitial(location))
            {
                RunnerApp.Instance.LastAdDisplayedTime = System.DateTime.Now;
                RunnerApp.Instance.DisplayedAdsThisSession += 1;
                Interstitial.ShowInterstitial(location);
            }
            Interstitial.CacheInterstitial(location);
        }
    }

    void PreCacheInterstitial(string location)
    {
        if (Interstitial.HasCachedInterstitial(location) == false)
        {
            Interstitial.CacheInterstitial(location);
        }
    }

    /// <summary>
    /// Parses the config and writes every value to PlayerPrefs so later sessions work offline. All
    /// of it is skipped unless the JSON has rateItMessageMaxBuild and build info is available. A
    /// non-numeric build number or value given to the Parse helpers throws.
    /// </summary>
    void OnRateConfigFileLoaded(bool sucess, string result)
    {
        if (sucess == false)
            return;

        var defaultLanguage = "en";

        var json = Prime31.JsonExtensions.dictionaryFromJson(result);

        object maxBuild;
        if (json != null && json.TryGetValue("rateItMessageMaxBuild", out maxBuild) && RunnerApp.Instance != null && RunnerApp.HasBuildInfo)
        {
            // Only the rate message itself is limited by build: with build 120 and max 118 the
            // message is not stored, while titles, buttons, URL and ad settings below are still
            // applied.
            var buildNum = int.Parse(RunnerApp.BuildNumber);
            var maxBuildNum = int.Parse(maxBuild.ToString());
            if (buildNum <= maxBuildNum)
            {
                if (json.ContainsKey("rateItMessage"))
                {
                    // Localized entries are objects keyed by language; only the English entry is
                    // read.
                    var text = (string)((Dictionary<string, object>)json["rateItMessage"])[defaultLanguage];
                    PlayerPrefs.SetString("rateAppServerMessage", text);
                    PlayerPrefs.Save();
                }
            }

            var rateItTwoPopups = ExtractDictionaryBool(json, "rateItTwoPopups", false);
            PlayerPrefs.SetInt(RateItTwoPopupsSaveKey, (rateItTwoPopups) ? 1 : 0);

            var rateItConfigId = ExtractDictionaryString(json, "rateItConfigId", "000");
            PlayerPrefs.SetString(RateItConfigIdSaveKey, rateItConfigId);

            if (json.ContainsKey("rateItTitle"))
            {
                var text = (string)((Dictionary<string, object>)json["rateItTitle"])[defaultLanguage];
                PlayerPrefs.SetString("rateAppServerTitle", text);
                PlayerPrefs.Save();
            }

            if (json.ContainsKey("rateItButtonYes"))
            {
                var text = (string)((Dictionary<string, object>)json["rateItButtonYes"])[defaultLanguage];
                PlayerPrefs.SetString("rateAppServerButtonYes", text);
                PlayerPrefs.Save();
            }

            if (json.ContainsKey("rateItButtonNo"))
            {
                var text = (string)((Dictionary<string, object>)json["rateItButtonNo"])[defaultLanguage];
                PlayerPrefs.SetString("rateAppServerButtonNo", text);
                PlayerPrefs.Save();
            }

            if (json.ContainsKey("likeGameTitle"))
            {
                var text = (string)((Dictionary<string, object>)json["likeGameTitle"])[defaultLanguage];
                PlayerPrefs.SetString("likeAppServerTitle", text);
                PlayerPrefs.Save();
            }
            if (json.ContainsKey("likeGameMessage"))
            {
                var text = (string)((Dictionary<string, object>)json["likeGameMessage"])[defaultLanguage];
                PlayerPrefs.SetString("likeAppServerMessage", text);
                PlayerPrefs.Save();
            }
            if (json.ContainsKey("likeGameButtonYes"))
            {
                var text = (string)((Dictionary<string, object>)json["likeGameButtonYes"])[defaultLanguage];
                PlayerPrefs.SetString("likeAppServerButtonYes", text);
                PlayerPrefs.Save();
            }
            if (json.ContainsKey("likeGameButtonNo"))
            {
                var text = (string)((Dictionary<string, object>)json["likeGameButtonNo"])[defaultLanguage];
                PlayerPrefs.SetString("likeAppServerButtonNo", text);
                PlayerPrefs.Save();
            }

            // Picks the first rateItUrl entry whose key appears in the operating system string, in
            // dictionary order; with no match the entry under "default" is used. For example a key
            // "Android" matches an OS string that contains "Android".
            if (json.ContainsKey("rateItUrl") && string.IsNullOrEmpty(SystemInfo.operatingSystem) == false)
            {
                var unityPlatform = SystemInfo.operatingSystem;

                var urlFound = false;

                var urlDictionary = (Dictionary<string, object>)json["rateItUrl"];
                foreach (var platform in urlDictionary)
                {
                    if (unityPlatform.Contains(platform.Key))
                    {
                        PlayerPrefs.SetString("rateAppServerUrl", (string)platform.Value);
                        PlayerPrefs.Save();
                        urlFound = true;
                        break;
                    }
                }

                if (urlFound == false)
                {
                    var text = (string)((Dictionary<string, object>)json["rateItUrl"])["default"];
                    PlayerPrefs.SetString("rateAppServerUrl", text);
                    PlayerPrefs.Save();
                }
            }

            // Server values replace both the live fields and their PlayerPrefs copies, so the
            // change applies now and in later launches. Missing keys fall back to the defaults
            // given here, which for disableAdsFirstRun is true.
            _alternativeStoreFlowEnabled = ExtractDictionaryBool(json, "alternativeStoreFlow", false);
            PlayerPrefs.SetInt(AlternativeStoreFlowEnabledSaveKey, _alternativeStoreFlowEnabled ? 1 : 0);

            _disableAdsFirstSession = ExtractDictionaryBool(json, "disableAdsFirstSession", true);
            PlayerPrefs.SetInt(DisableAdsFirstSessionSaveKey, _disableAdsFirstSession ? 1 : 0);

            _adsMinimumInterval = ExtractDictionaryFloat(json, "adsMinimumInterval", 3600);
            PlayerPrefs.SetFloat(AdsMinimumIntervalSaveKey, _adsMinimumInterval);

            _adsPerSession = ExtractDictionaryInt(json, "adsPerSession", 1);
            PlayerPrefs.SetInt(AdsPerSessionSaveKey, _adsPerSession);

            _disableAdsFirstRun = ExtractDictionaryBool(json, "disableAdsFirstRun", true);
            PlayerPrefs.SetInt(DisableAdsFirstRunSaveKey, _disableAdsFirstRun ? 1 : 0);

            float adTimeOutSeconds = ExtractDictionaryFloat(json, "iadsTimeOutSeconds", 6f);
            PlayerPrefs.SetFloat(AdController.IAdTimeOutSecondsSaveKey, adTimeOutSeconds);

            string admobAppId = ExtractDictionaryString(json, "adMobAppId", string.Empty);
            PlayerPrefs.SetString(AdController.AdMobAppIdSaveKey, admobAppId);

            int admobBannerCount = ExtractDictionaryInt(json, "adMobBannerCount", 1);
            PlayerPrefs.SetInt(AdController.AdMobBannerCountSaveKey, admobBannerCount);

            int rateRunsCount = ExtractDictionaryInt(json, "rateItRunsCount", _rateMeRunsCount);
            PlayerPrefs.SetInt(RateMeRunsSaveKey, rateRunsCount);

            int socialLoginPrize = ExtractDictionaryInt(json, "socialLoginPrize", _socialLoginPrize);
            PlayerPrefs.SetInt(SocialLoginPrizeSaveKey, socialLoginPrize);

            string inMobiAppId = ExtractDictionaryString(json, "inMobiAppId", string.Empty);
            PlayerPrefs.SetString(RunnerApp.InMobiAppIdSaveKey, inMobiAppId);
        }
    }

    /// <summary>
    /// Returns the default when the dictionary is null or lacks the key; otherwise parses the
    /// value's text, so "true" or "True" give true and any other text throws.
    /// </summary>
    bool ExtractDictionaryBool(Dictionary<string, object> dictionary, string key, bool defaulValue)
    {
        bool returnValue = defaulValue;
        object val;
        if (dictionary != null && dictionary.TryGetValue(key, out val))
        {
            returnValue = bool.Parse(val.ToString());
        }
        return returnValue;
    }

    /// <summary>
    /// Same lookup as the bool version; the value's text is parsed as a float with the current
    /// culture.
    /// </summary>
    float ExtractDictionaryFloat(Dictionary<string, object> dictionary, string key, float defaulValue)
    {
        float returnValue = defaulValue;

        object val;
        if (dictionary != null && dictionary.TryGetValue(key, out val))
        {
            returnValue = float.Parse(val.ToString());
        }
        return returnValue;
    }

    /// <summary>
    /// Same lookup; a value such as "3" parses, "3.5" throws.
    /// </summary>
    int ExtractDictionaryInt(Dictionary<string, object> dictionary, string key, int defaulValue)
    {
        int returnValue = defaulValue;

        object val;
        if (dictionary != null && dictionary.TryGetValue(key, out val))
        {
            returnValue = int.Parse(val.ToString());
        }
        return returnValue;
    }

    /// <summary>
    /// Same lookup; any present value is converted with ToString, so a number comes back as its
    /// text.
    /// </summary>
    string ExtractDictionaryString(Dictionary<string, object> dictionary, string key, string defaulValue)
    {
        string returnValue = defaulValue;

        object val;
        if (dictionary != null && dictionary.TryGetValue(key, out val))
        {
            returnValue = val.ToString();
        }
        return returnValue;
    }

    void OnStoreManagerBoughtItem(StoreItemData itemData)
    {
        _missionsController.OnBoughtItem(itemData);
    }

    /// <summary>
    /// Shows the one-time home offer, then waits 1.5 s before taps may start a run and the start UI
    /// appears with the current login prize.
    /// </summary>
    IEnumerator TapToStart()
    {
        ShowHomeOffer();
        yield return new WaitForSeconds(1.5f);
        _canStart = true;
        _gameStartUIController.Init(GetSocialLoginPrize());
        _gameStartUIController.gameObject.SetActive(true);
    }

    /// <summary>
    /// The server value wins once saved; otherwise the serialized prize is used.
    /// </summary>
    int GetSocialLoginPrize()
    {
        return PlayerPrefs.GetInt(SocialLoginPrizeSaveKey, _socialLoginPrize);
    }

    /// <summary>
    /// Called once lives run out. The best score is raised and reported only when this run beats
    /// it, the save happens either way, and StopAllCoroutines cancels pending work such as an
    /// unpause countdown or a queued interstitial before the revive window is scheduled.
    /// </summary>
    private void EndGame(int remaningLifes)
    {
        if (RunnerApp.Instance != null)
        {
            if (_score > RunnerApp.Instance.PlayerProfile.Score)
            {
                RunnerApp.Instance.PlayerProfile.Score = Mathf.Max(RunnerApp.Instance.PlayerProfile.Score, _score);
                if (RunnerSocialManager.Instance != null)
                {
                    RunnerSocialManager.Instance.ReportScore();
                }
            }
            RunnerApp.Instance.SaveGame();
        }

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.StopBGM(2f);
        }

        StopAllCoroutines();

        _hudUIController.gameObject.SetActive(false);
        _pauseUIController.gameObject.SetActive(false);

        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.GameResults(remaningLifes, _coins, _score, _levelController.CurrentChunkId);
        }

        ShowReviveWindow();
    }

    /// <summary>
    /// Revive state is set at once while the window itself opens 2 s later.
    /// </summary>
    private void ShowReviveWindow()
    {
        CurrentScreen = ScreenState.Revive;
        StartCoroutine(ShowReviveWindowCoroutine(2f));
    }

    /// <summary>
    /// With mystery boxes collected, the box screen comes first and the banner and interstitial
    /// wait for OnAllCollected; otherwise the banner shows at 0.4 s and the interstitial at 0.5 s.
    /// The results screen is scheduled at 0.3 s in both cases.
    /// </summary>
    private void ContinueEndGame()
    {
        if (_movementController.CollectedMisteryBoxes > 0)
        {
            StartCoroutine(ShowEndGameMisteryBoxScreen(.2f));
        }
        else
        {
            StartCoroutine(ShowAdsCoroutine(.4f));
            StartCoroutine(ShowInterstitial(InterstitialEndgame, 0.5f));
        }
        CurrentScreen = ScreenState.Result;
        StartCoroutine(ShowEndGameScreen(0.3f));
    }

    IEnumerator ShowAdsCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        _AdController.ShowBanner();
    }

    void OnPlayAgainChunkStart()
    {
        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.TutorialRetry(_score, _levelController.CurrentChunkId);
        }
        _tutorialController.ShowTryAgainMessage();
    }

    /// <summary>
    /// The 0.1 s delay lets the pause and HUD panels swap after the current frame's input has been
    /// handled.
    /// </summary>
    void SetActiveDelay(GameObject gameObject, bool active)
    {
        StartCoroutine(SetActiveDelayCoroutine(gameObject, active));
    }

    IEnumerator SetActiveDelayCoroutine(GameObject gameObject, bool active)
    {
        yield return new WaitForSeconds(.1f);
        gameObject.SetActive(active);
    }

    /// <summary>
    /// The subscription is made here and removed in OnAllCollected, so each run adds exactly one
    /// handler.
    /// </summary>
    IEnumerator ShowEndGameMisteryBoxScreen(float delay)
    {
        yield return new WaitForSeconds(delay);
        _misteryBoxUIController.EventAllCollected += OnAllCollected;
        _misteryBoxUIController.Show(_movementController.CollectedMisteryBoxes);
    }

    /// <summary>
    /// Refreshes the currency shown on the end screen after box rewards, then unsubscribes and
    /// starts the ads deferred by ContinueEndGame.
    /// </summary>
    void OnAllCollected()
    {
        _endGameUIController.UpdateCurrencyIndicator();
        _misteryBoxUIController.EventAllCollected -= OnAllCollected;
        StartCoroutine(ShowInterstitial(InterstitialEndgame, 0.5f));
        StartCoroutine(ShowAdsCoroutine(.4f));
    }

    IEnumerator ShowReviveWindowCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        _reviveUIController.Show();
    }

    void InitOfferCounter()
    {
        if (PlayerPrefs.HasKey(NextOfferSaveKey) == false)
        {
            SetupNextOffer();
        }
    }

    /// <summary>
    /// Schedules the next offer relative to the current run count. With table {3, 5}, index 0 and
    /// 10 runs, the next offer is at run 13 and the index becomes 1; after the table is used up
    /// each gap is 20 runs.
    /// </summary>
    private void SetupNextOffer()
    {
        int currRunsCount = PlayerPrefs.GetInt(RunsCountSaveKey, 0);
        int offerFrequencyIndex = PlayerPrefs.GetInt(OfferFrequencyIndexSaveKey, 0);
        if (offerFrequencyIndex < _offerFrequencyTable.Length)
        {
            PlayerPrefs.SetInt(NextOfferSaveKey, currRunsCount + _offerFrequencyTable[offerFrequencyIndex]);
            PlayerPrefs.SetInt(OfferFrequencyIndexSaveKey, offerFrequencyIndex + 1);
        }
        else
        {
            PlayerPrefs.SetInt(NextOfferSaveKey, currRunsCount + 20);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// When the run count has reached the scheduled value, reschedules first, then returns offer
    /// items in rotation: the saved index wraps to 0 once past the last item, and the next index is
    /// saved. With 3 items and saved index 3, item 0 is returned and 1 is saved. Returns null when
    /// no offer is due.
    /// </summary>
    OfferItemData CheckShowOffer()
    {
        int runsCount = PlayerPrefs.GetInt(RunsCountSaveKey, 0);
        int nextOfferRunsCount = PlayerPrefs.GetInt(NextOfferSaveKey, 0);
        bool show = runsCount >= nextOfferRunsCount;
        if (show)
        {
            SetupNextOffer();

            int nextOffer = PlayerPrefs.GetInt(OfferItemIndexSaveKey, 0);
            if (nextOffer > _offerItens.Length - 1)
            {
                nextOffer = 0;
            }
            PlayerPrefs.SetInt(OfferItemIndexSaveKey, nextOffer + 1);
            PlayerPrefs.Save();
            return _offerItens[nextOffer];
        }
        return null;
    }

    /// <summary>
    /// The home offer is shown at most once per install; the flag is saved before it is shown.
    /// </summary>
    void ShowHomeOffer()
    {
        bool homeOfferSeen = PlayerPrefs.GetInt(HomeOfferSaveKey, 0) == 1;
        if (homeOfferSeen == false)
        {
            PlayerPrefs.SetInt(HomeOfferSaveKey, 1);
            PlayerPrefs.Save();

            StartCoroutine(ShowOfferItem(_singleTimeHomeOfferItem, 1f));
        }
    }

    /// <summary>
    /// The continue button needs the app singleton, more than one session, and the alternative
    /// store flow enabled by config.
    /// </summary>
    bool ShowEndgameContinueButton()
    {
        return RunnerApp.Instance != null && RunnerApp.Instance.GetSessionCount() > 1 && _alternativeStoreFlowEnabled;
    }

    /// <summary>
    /// Increments and saves the run count, then picks one of three end screens: rate prompt, offer,
    /// or plain. The rate prompt needs the app not yet rated and the new run count exactly equal to
    /// the threshold; with threshold 3 it appears only on the third completed run's results.
    /// </summary>
    IEnumerator ShowEndGameScreen(float delay)
    {
        yield return new WaitForSeconds(delay);
        int runs = PlayerPrefs.GetInt(RunsCountSaveKey, 0);
        bool rated = PlayerPrefs.GetInt(RateMeSaveKey, 0) == 1;
        int rateMeRunsCount = PlayerPrefs.GetInt(RateMeRunsSaveKey, _rateMeRunsCount);
        PlayerPrefs.SetInt(RunsCountSaveKey, ++runs);
        PlayerPrefs.Save();

        bool showRate = !rated && runs == rateMeRunsCount;

        if (showRate)
        {
            // The rate and offer cases pass 0.6 as the third Init value; the plain case passes 0.
            _endGameUIController.Init(_score, _coins, 0.6f, _missionCompleted, ShowEndgameContinueButton());
        }
        else
        {
            OfferItemData offerItem = CheckShowOffer();
            if (offerItem != null)
            {
                _endGameUIController.Init(_score, _coins, 0.6f, _missionCompleted, ShowEndgameContinueButton());
                StartCoroutine(ShowOfferItem(offerItem, 0.6f));
            }
            else
            {
                _endGameUIController.Init(_score, _coins, 0.0f, _missionCompleted, ShowEndgameContinueButton());
            }
        }
        _endGameUIController.gameObject.SetActive(true);
        _missionCompleted = false;

        if (showRate)
        {
            yield return new WaitForSeconds(0.4f);

            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.ShowReviewPopup();
            }

            // The config flag chooses a two-step flow (a like question first, then the review
            // request) or the review request alone.
            var rateItTwoPopups = PlayerPrefs.GetInt(RateItTwoPopupsSaveKey) == 1;
            if (rateItTwoPopups)
            {
                DisplayLikeMessage();
            }
            else
            {
                DisplayReviewMessage();
            }
        }
    }

    /// <summary>
    /// Server texts override the serialized text ids when present. Left is the no button, right is
    /// yes, and both handlers unsubscribe both events so they never pile up.
    /// </summary>
    void DisplayReviewMessage()
    {
        var title = PlayerPrefs.GetString("rateAppServerTitle", _ratemeTitle);
        var message = PlayerPrefs.GetString("rateAppServerMessage", _ratemeText);

        var yesButton = PlayerPrefs.GetString("rateAppServerButtonYes", _popupController.PopupYesTextId);
        var noButton = PlayerPrefs.GetString("rateAppServerButtonNo", _popupController.PopupNoTextId);
        _popupController.ShowPopup(title, message, noButton, yesButton);
        _popupController.EventLeftButtonClick += OnAppReviewNoSelected;
        _popupController.EventRightButtonClick += OnAppReviewYesSelected;
    }

    /// <summary>
    /// First step of the two-step flow, built the same way as the review popup.
    /// </summary>
    void DisplayLikeMessage()
    {
        var title = PlayerPrefs.GetString("likeAppServerTitle", _likeAppTitle);
        var message = PlayerPrefs.GetString("likeAppServerMessage", _likeAppText);
        var yesButton = PlayerPrefs.GetString("likeAppServerButtonYes", _popupController.PopupYesTextId);
        var noButton = PlayerPrefs.GetString("likeAppServerButtonNo", _popupController.PopupNoTextId);
        _popupController.ShowPopup(title, message, noButton, yesButton);

        _popupController.EventLeftButtonClick += OnAppLikeNoSelected;
        _popupController.EventRightButtonClick += OnAppLikeYesSelected;
    }

    /// <summary>
    /// Declining the like question marks the app as rated so the prompt never returns.
    /// </summary>
    void OnAppLikeNoSelected()
    {
        _popupController.EventLeftButtonClick -= OnAppLikeNoSelected;
        _popupController.EventRightButtonClick -= OnAppLikeYesSelected;

        PlayerPrefs.SetInt(RateMeSaveKey, 1);
        PlayerPrefs.Save();

        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.DontLikeAppSelected();
        }
    }

    /// <summary>
    /// Liking leads to the review popup 0.2 s later, after this popup has closed.
    /// </summary>
    void OnAppLikeYesSelected()
    {
        _popupController.EventLeftButtonClick -= OnAppLikeNoSelected;
        _popupController.EventRightButtonClick -= OnAppLikeYesSelected;

        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.LikeAppSelected();
        }

        Invoke("DisplayReviewMessage", 0.2f);
    }

    /// <summary>
    /// Handles the like answer from AppRater: "like" opens the review popup, any other answer marks
    /// the app as rated.
    /// </summary>
    void OnAppLikeOptionSelected(string option)
    {
        AppRater.EventAppLikeOptionSelected -= OnAppLikeOptionSelected;

        if (option == "like")
        {
            Invoke("DisplayReviewMessage", 0.2f);
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.LikeAppSelected();
            }
        }
        else
        {
            PlayerPrefs.SetInt(RateMeSaveKey, 1);
            PlayerPrefs.Save();
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.DontLikeAppSelected();
            }
        }
    }

    void OnAppReviewNoSelected()
    {
        _popupController.EventLeftButtonClick -= OnAppReviewNoSelected;
        _popupController.EventRightButtonClick -= OnAppReviewYesSelected;

        PlayerPrefs.SetInt(RateMeSaveKey, 1);
        PlayerPrefs.Save();
        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.CancelReviewSelected();
        }
    }

    /// <summary>
    /// Stores Time.time so the resume handler can report a return from the store page, marks the
    /// app as rated, then opens the server URL or the built-in one.
    /// </summary>
    void OnAppReviewYesSelected()
    {
        _popupController.EventLeftButtonClick -= OnAppReviewNoSelected;
        _popupController.EventRightButtonClick -= OnAppReviewYesSelected;

        PlayerPrefs.SetFloat(RateAppStartTimeSaveKey, Time.time);
        PlayerPrefs.SetInt(RateMeSaveKey, 1);
        PlayerPrefs.Save();
        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.ReviewAppSelected();
        }

        var url = PlayerPrefs.GetString("rateAppServerUrl");
        if (string.IsNullOrEmpty(url))
        {
            url = "market://details?id=com.example.ninjarunfree";
        }
        Application.OpenURL(url);
    }

    /// <summary>
    /// "review" marks the app as rated and stores the time, "later" sets the run count back to 1 so
    /// the prompt comes again when the count reaches the threshold, and any other answer marks it
    /// as rated. The run count reset also moves the offer schedule, which compares against the same
    /// count.
    /// </summary>
    void OnAppReviewOptionSelected(string option)
    {
        if (option == "review")
        {
            PlayerPrefs.SetFloat(RateAppStartTimeSaveKey, Time.time);
            PlayerPrefs.SetInt(RateMeSaveKey, 1);
            PlayerPrefs.Save();
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.ReviewAppSelected();
            }
        }
        else if (option == "later")
        {
            PlayerPrefs.SetInt(RunsCountSaveKey, 1);
            PlayerPrefs.Save();
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.ReviewLaterSelected();
            }
        }
        else
        {
            PlayerPrefs.SetInt(RateMeSaveKey, 1);
            PlayerPrefs.Save();
            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.CancelReviewSelected();
            }
        }
        AppRater.EventAppReviewOptionSelected -= OnAppReviewOptionSelected;
    }

    void OnMissionComplete(IMission mission)
    {
        _missionCompleted = true;
    }

    /// <summary>
    /// Removes only the singleton subscriptions, since those objects can outlive this scene.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.PlayerProfile.EventSoftCurrencyChanged -= OnCoinsChanged;
        }

        if (RunnerSocialManager.Instance != null)
        {
            RunnerSocialManager.Instance.EventAuthenticated -= OnAuthenticated;
            RunnerSocialManager.Instance.EventScoreLoaded -= OnEventScoreLoaded;
        }

        if (StoreManager.Instance != null)
        {
            StoreManager.Instance.BoughtItem -= OnStoreManagerBoughtItem;
        }
    }

    /// <summary>
    /// Spending is reported to missions on any screen. The run coin total changes only outside Home
    /// and the shops, so store purchases and login prizes do not count toward a run while Result,
    /// Revive and Game changes do.
    /// </summary>
    private void OnCoinsChanged(int totalCoins, int added)
    {
        if (added < 0)
        {
            _missionsController.OnSpentCoins(-added);
        }

        if (CurrentScreen != ScreenState.ShopHome && CurrentScreen != ScreenState.ShopResult && CurrentScreen != ScreenState.Home)
        {
            _coins += added;
            _hudUIController.OnCoinsChanged(_coins);
        }
    }

    /// <summary>
    /// Raised when the run begins. The HUD shows only in Game state, and power-up buttons are
    /// offered only when the level skips its first sequence and the player owns at least one of
    /// that power-up.
    /// </summary>
    void OnRun()
    {
        if (CurrentScreen == ScreenState.Game)
        {
            _hudUIController.gameObject.SetActive(true);
        }
        _movementController.DisableInput(false);

        if (RunnerApp.Instance != null)
        {
            if (_levelController.SkipFirstSequence)
            {
                int powerUpOneQuant = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_powerUpHeadStart);
                int powerUpTwoQuant = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_powerUpScoreMultiplier);
                int powerUpFixedQuant = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_powerUpInvencible);
                if (powerUpOneQuant > 0)
                {
                    EnablePowerUpButtonOne(_powerUpHeadStart, powerUpOneQuant);
                }

                if (powerUpTwoQuant > 0)
                {
                    EnablePowerUpButtonTwo(_powerUpScoreMultiplier, powerUpTwoQuant);
                }

                if (powerUpFixedQuant > 0)
                {
                    EnablePowerUpButtonFixed(_powerUpInvencible, powerUpFixedQuant);
                }
            }
        }
    }

    void OnLookBehind()
    {
        _gameStartUIController.gameObject.SetActive(false);
        _curveChanceController.OnRunStart();
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.RestoreBGMVolume();
        }
    }

    /// <summary>
    /// Side and front collisions that are only avoided end the run when they leave 0 lives.
    /// </summary>
    void OnIgnoreSideColision(RunnerEnums.Direction direction, int remaningLifes)
    {
        if (remaningLifes == 0)
        {
            EndGame(remaningLifes);
        }
    }

    void OnBackTolane(RunnerEnums.Direction direction, int remaningLifes)
    {
        if (remaningLifes == 0)
        {
            EndGame(remaningLifes);
        }
    }

    void OnIgnoreFrontColision(int remaningLifes)
    {
        if (remaningLifes == 0)
        {
            EndGame(remaningLifes);
        }
    }

    /// <summary>
    /// A direct front collision ends the run whatever lives remain.
    /// </summary>
    void OnFrontCollision(int remaningLifes, GameObject gameObject, RunnerEnums.BodyPart bodyPart)
    {
        EndGame(remaningLifes);
    }

    void OnCollectCoin(int amount)
    {
    }

    /// <summary>
    /// Clearing _canStart first means a second tap cannot start movement again.
    /// </summary>
    void HandleTap(Vector2 position)
    {
        if (_canStart && CurrentScreen == ScreenState.Home)
        {
            _canStart = false;
            _movementController.StartMovement();
            CurrentScreen = ScreenState.Game;

            if (NinjaAnalyticsManager.Instance != null)
            {
                NinjaAnalyticsManager.Instance.RunStart(false);
            }
        }
    }

    /// <summary>
    /// Polls the movement score each frame in Game state and pushes it to the HUD only when its
    /// truncated integer value changes.
    /// </summary>
    void Update()
    {
        if (CurrentScreen == ScreenState.Game && _score != (int)_movementController.Score)
        {
            _score = (int)_movementController.Score;
            _hudUIController.OnScoreChanged(_score);
        }
    }

    /// <summary>
    /// Runs on both pause and resume. Pausing mid-run opens the pause menu, and the score mismatch
    /// popup is allowed again after the app leaves. The session ad count is reset on both. Resuming
    /// on Home re-checks login after 5 s and re-downloads the config.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause && CurrentScreen == ScreenState.Game)
        {
            PauseGame();
        }

        if (pause && RunnerSocialManager.Instance != null)
        {
            RunnerSocialManager.Instance.ScoreMismatchPopupDisplayed = false;
        }

        if (!pause && CurrentScreen == ScreenState.Home)
        {
            CancelInvoke("CheckFacebookLoggedIn");
            Invoke("CheckFacebookLoggedIn", 5f);
        }

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.DisplayedAdsThisSession = 0;
        }

        if (pause == false)
        {
            DownloadServerConfigFile();

            // The stored review time is compared with Time.time to report a return from the store
            // page; the key is deleted either way so this reports at most once per review click.
            if (PlayerPrefs.HasKey(RateAppStartTimeSaveKey))
            {
                var rateStartTime = PlayerPrefs.GetFloat(RateAppStartTimeSaveKey);
                if (rateStartTime <= Time.time)
                {
                    if (NinjaAnalyticsManager.Instance != null)
                    {
                        NinjaAnalyticsManager.Instance.BackToAppAfterReview();
                    }
                }
                PlayerPrefs.DeleteKey(RateAppStartTimeSaveKey);
            }
        }

        // Returning to the results screen tries an interstitial, but not while the store is
        // processing, so returning from a purchase dialog does not trigger an ad.
        if (pause == false && CurrentScreen == ScreenState.Result)
        {
            if (StoreManager.Instance != null && StoreManager.Instance.IsProcessing() == false)
            {
                StartCoroutine(ShowInterstitial(InterstitialEndgame, 0.5f));
            }
        }
    }

    /// <summary>
    /// All four rules must pass. Time: with a 3600 s interval more than 3630 s must have passed,
    /// since 30 s are added. Count: ads shown this session must be below the limit. First session:
    /// blocked when the session count is 1 and the config disables it. First run: blocked when the
    /// saved run count is exactly 1 and the config disables it.
    /// </summary>
    bool CanShowAd()
    {
        if (RunnerApp.Instance == null)
            return false;

        var spanFromLastTime = System.DateTime.Now - RunnerApp.Instance.LastAdDisplayedTime;

        var extraSecondsGap = 30d;
        var enoughTimePassedSinceLastAd = spanFromLastTime.TotalSeconds > _adsMinimumInterval + extraSecondsGap;

        var limitPerSession = RunnerApp.Instance.DisplayedAdsThisSession < _adsPerSession;

        bool allowedOnSessionFirstVideo = true;
        if (RunnerApp.Instance != null && RunnerApp.Instance.GetSessionCount() == 1 && _disableAdsFirstSession)
        {
            allowedOnSessionFirstVideo = false;
        }

        bool allowedInFirstRun = true;
        var runsCount = PlayerPrefs.GetInt(RunsCountSaveKey, 0);
        if (runsCount == 1 && _disableAdsFirstRun)
        {
            allowedInFirstRun = false;
        }

        return allowedOnSessionFirstVideo && enoughTimePassedSinceLastAd && allowedInFirstRun && limitPerSession;
    }

    /// <summary>
    /// Shows the login button and hides the profile image if still not signed in, and always
    /// refreshes the settings panel.
    /// </summary>
    void CheckFacebookLoggedIn()
    {
        if (RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.IsAuthenticated() == false)
        {
            _gameStartUIController.ShowFBLoginButton();
            _gameStartUIController.ShowProfileImage(false);
        }

        _settingsUIController.UpdateSettings();
    }

    /// <summary>
    /// Pauses only from Game; the assignment inside the call keeps _paused in step with the pause
    /// state.
    /// </summary>
    public void PauseGame()
    {
        if (CurrentScreen == ScreenState.Game)
        {
            Pause(_paused = true);
        }
    }

    /// <summary>
    /// Flips _paused and applies it, allowed from Game or Pause.
    /// </summary>
    public void TogglePause()
    {
        if (CurrentScreen == ScreenState.Game || CurrentScreen == ScreenState.Pause)
        {
            Pause(_paused = !_paused);
        }
    }

    /// <summary>
    /// Pausing stops all coroutines, which also cancels a pending unpause countdown, and then
    /// freezes at once. Unpausing runs through a countdown coroutine. Panel swaps are started after
    /// StopAllCoroutines, so they still run.
    /// </summary>
    private void Pause(bool pause)
    {
        if (pause == false)
        {
            StartCoroutine(UnpauseLogicDelayCoroutine());
        }
        else
        {
            StopAllCoroutines();
            PauseGameLogic(pause);
        }

        _tutorialController.EndAll();
        _pauseUIController.Init(_score, _coins);
        SetActiveDelay(_pauseUIController.gameObject, pause);
        SetActiveDelay(_hudUIController.gameObject, !pause);
    }

    /// <summary>
    /// _loadingScene makes repeated taps load the scene only once; nothing in this class clears it.
    /// </summary>
    private void Home()
    {
        if (RunnerApp.Instance != null)
        {
            if (_loadingScene == false)
            {
                _AdController.HideBanner();
                _loadingScene = true;

                RunnerApp.Instance.Home();
            }
        }
        else
        {
            Debug.LogWarning("run the game using Main Scene");
        }
    }

    /// <summary>
    /// Ignored while the leaderboard, missions or settings panel is open, and only one exit popup
    /// can be up at a time.
    /// </summary>
    private void ExitGame()
    {
        if (_leaderboardUIController.gameObject.activeInHierarchy
            || _missionsPopupController.gameObject.activeInHierarchy
            || _settingsUIController.gameObject.activeInHierarchy)
        {
            return;
        }

        if (_popupController.IsPopupActive() == false)
        {
            _popupController.ShowPopup(_exitGameTitleTextId, _exitGameMessageTextId, _popupController.PopupNoTextId, _popupController.PopupYesTextId);
            _popupController.EventLeftButtonClick += CancelExit;
            _popupController.EventRightButtonClick += ConfirmExit;
        }
    }

    /// <summary>
    /// Either exit button removes both handlers so the next popup starts clean.
    /// </summary>
    void CancelExit()
    {
        _popupController.EventLeftButtonClick -= CancelExit;
        _popupController.EventRightButtonClick -= ConfirmExit;
    }

    void ConfirmExit()
    {
        _popupController.EventLeftButtonClick -= CancelExit;
        _popupController.EventRightButtonClick -= ConfirmExit;

        Debug.Log("quit");
        Application.Quit();
    }

    private void Restart()
    {
        if (RunnerApp.Instance != null)
        {
            if (_loadingScene == false)
            {
                _AdController.HideBanner();
                _loadingScene = true;
                RunnerApp.Instance.RestartLevel();
            }
        }
        else
        {
            Debug.LogWarning("run the game using Main Scene");
        }
    }

    private void ShowSettings()
    {
        if (CurrentScreen == ScreenState.Home)
        {
            _settingsUIController.Show();
            CurrentScreen = ScreenState.Settings;
        }
    }

    private void HideSettings()
    {
        _settingsUIController.Hide();
        CurrentScreen = ScreenState.Home;
    }

    /// <summary>
    /// The store opens from Result or Home only; the shop state records which one so
    /// HideStoreCoroutine can go back to it.
    /// </summary>
    private void ShowStore()
    {
        if (CurrentScreen == ScreenState.Result)
        {
            CurrentScreen = ScreenState.ShopResult;
            StartCoroutine(ShowStoreResultCoroutine());
        }
        else if (CurrentScreen == ScreenState.Home)
        {
            CurrentScreen = ScreenState.ShopHome;
            StartCoroutine(ShowStoreHomeCoroutine());
        }
    }

    private void ShowStoreUpgrades()
    {
        if (CurrentScreen == ScreenState.Result)
        {
            CurrentScreen = ScreenState.ShopResult;
            StartCoroutine(ShowStoreUpgradesCoroutine());
        }
    }

    private void ShowStoreResultContinue()
    {
        if (CurrentScreen == ScreenState.Result)
        {
            CurrentScreen = ScreenState.ShopResult;
            StartCoroutine(ShowStoreResultContinueCoroutine());
        }
    }

    /// <summary>
    /// Each store coroutine fades to black, swaps the end or start UI for the store, hides the
    /// banner where one may be showing, turns off the main camera, then fades back in. Without the
    /// app singleton there is no fade and the swap happens in the same frame.
    /// </summary>
    IEnumerator ShowStoreResultCoroutine()
    {
        if (RunnerApp.Instance != null)
        {
            yield return RunnerApp.Instance.ScreenOverlay.FadeToBlack();
        }

        _storeUIController.Setup(false, _storeUIController.CurrencyCategory);
        _storeUIController.gameObject.SetActive(true);
        _endGameUIController.gameObject.SetActive(false);
        _AdController.HideBanner();

        SetMainCameraActive(false);

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.ScreenOverlay.Color = Color.black;
            RunnerApp.Instance.ScreenOverlay.FadeFromBlack();
        }
    }

    IEnumerator ShowStoreHomeCoroutine()
    {
        if (RunnerApp.Instance != null)
        {
            yield return RunnerApp.Instance.ScreenOverlay.FadeToBlack();
        }
        _storeUIController.Setup(false, string.Empty);
        _storeUIController.gameObject.SetActive(true);
        _gameStartUIController.gameObject.SetActive(false);
        SetMainCameraActive(false);

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.ScreenOverlay.Color = Color.black;
            RunnerApp.Instance.ScreenOverlay.FadeFromBlack();
        }
    }

    IEnumerator ShowStoreUpgradesCoroutine()
    {
        if (RunnerApp.Instance != null)
        {
            yield return RunnerApp.Instance.ScreenOverlay.FadeToBlack();
        }
        _storeUIController.Setup(false, _storeUIController.UgradesCategory);
        _storeUIController.gameObject.SetActive(true);
        _endGameUIController.gameObject.SetActive(false);
        _AdController.HideBanner();
        SetMainCameraActive(false);

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.ScreenOverlay.Color = Color.black;
            RunnerApp.Instance.ScreenOverlay.FadeFromBlack();
        }
    }

    IEnumerator ShowStoreResultContinueCoroutine()
    {
        if (RunnerApp.Instance != null)
        {
            yield return RunnerApp.Instance.ScreenOverlay.FadeToBlack();
        }

        // Only this entry passes the continue flag to the store, opened with no category.
        _storeUIController.Setup(ShowEndgameContinueButton(), string.Empty);
        _storeUIController.gameObject.SetActive(true);
        _endGameUIController.gameObject.SetActive(false);
        _AdController.HideBanner();

        SetMainCameraActive(false);

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.ScreenOverlay.Color = Color.black;
            RunnerApp.Instance.ScreenOverlay.FadeFromBlack();
        }
    }

    void ShowRanking()
    {
        if (CurrentScreen == ScreenState.Home && RunnerSocialManager.Instance != null)
        {
            _leaderboardUIController.Show();
        }
    }

    void ShowMissionsPopup()
    {
        if (CurrentScreen == ScreenState.Home || CurrentScreen == ScreenState.Result)
        {
            _missionsPopupController.gameObject.SetActive(true);
        }
    }

    void HideMissionsPopup()
    {
        _missionsPopupController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Closing is ignored while a popup (for example a purchase result) is open.
    /// </summary>
    private void HideStore()
    {
        if (_popupController.IsPopupActive() == false)
        {
            StartCoroutine(HideStoreCoroutine());
        }
    }

    /// <summary>
    /// Returns to the results screen (with the banner again) or to Home (with a refreshed start UI)
    /// according to where the store was opened from. SpawnCharacter runs because a store visit may
    /// have equipped a different character.
    /// </summary>
    IEnumerator HideStoreCoroutine()
    {
        if (RunnerApp.Instance != null)
        {
            yield return RunnerApp.Instance.ScreenOverlay.FadeToBlack();
        }

        if (CurrentScreen == ScreenState.ShopResult)
        {
            _storeUIController.gameObject.SetActive(false);
            _endGameUIController.gameObject.SetActive(true);

            StartCoroutine(ShowAdsCoroutine(.4f));
            CurrentScreen = ScreenState.Result;
        }
        else
        {
            _storeUIController.gameObject.SetActive(false);

            _gameStartUIController.Init(GetSocialLoginPrize());
            _gameStartUIController.gameObject.SetActive(true);

            CurrentScreen = ScreenState.Home;
        }
        SpawnCharacter();
        SetMainCameraActive(true);

        if (RunnerApp.Instance != null)
        {
            RunnerApp.Instance.ScreenOverlay.Color = Color.black;
            RunnerApp.Instance.ScreenOverlay.FadeFromBlack();
        }
    }

    /// <summary>
    /// At the two highest quality levels the main camera is left on.
    /// </summary>
    void SetMainCameraActive(bool active)
    {
        if (GfxQualitySettings.Quality == GfxQualitySettings.GfxQuality.Fantastic
            || GfxQualitySettings.Quality == GfxQualitySettings.GfxQuality.Beautiful)
        {
            return;
        }

        GameObject bgCamera = GameObject.FindGameObjectWithTag("MainCamera");
        bgCamera.GetComponent<Camera>().enabled = active;
    }

    /// <summary>
    /// Waits 0.15 s for the panel swap, makes sure the HUD is visible, shows its countdown, and
    /// resumes game logic 3 s later. A pause during these 3 s stops this coroutine.
    /// </summary>
    IEnumerator UnpauseLogicDelayCoroutine()
    {
        yield return new WaitForSeconds(.15f);
        if (_hudUIController.gameObject.activeInHierarchy == false)
        {
            _hudUIController.gameObject.SetActive(true);
        }
        _hudUIController.StartCountDown();
        yield return new WaitForSeconds(3f);
        PauseGameLogic(false);
    }

    /// <summary>
    /// Freezes or resumes game time, music, input, and every Animation, Animator and Rigidbody
    /// under objects tagged "Animated". Rigidbodies are fully frozen on pause; on resume their
    /// constraints are set to frozen rotation only.
    /// </summary>
    void PauseGameLogic(bool pause)
    {
        if (pause)
        {
            GameTime.Pause();
            CurrentScreen = ScreenState.Pause;
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.StopBGM();
            }
        }
        else
        {
            GameTime.Resume();
            CurrentScreen = ScreenState.Game;
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.ResumeBGM(0.5f);
            }
        }

        _movementController.DisableInput(pause);

        GameObject[] animatedObjects = GameObject.FindGameObjectsWithTag("Animated");
        foreach (GameObject animatedObject in animatedObjects)
        {
            Animation[] animations = animatedObject.GetComponentsInChildren<Animation>();
            foreach (Animation anim in animations)
            {
                if (animations != null)
                {
                    anim.enabled = !pause;
                }
            }

            Animator[] animators = animatedObject.GetComponentsInChildren<Animator>();
            foreach (Animator anim in animators)
            {
                if (anim != null)
                {
                    anim.enabled = !pause;
                }
            }

            Rigidbody[] rigidbodies = animatedObject.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rigidbody in rigidbodies)
            {
                if (rigidbody != null)
                {
                    if (pause)
                    {
                        rigidbody.constraints = RigidbodyConstraints.FreezeAll;
                    }
                    else
                    {
                        rigidbody.constraints =
                            RigidbodyConstraints.FreezeRotationX
                            | RigidbodyConstraints.FreezeRotationY
                            | RigidbodyConstraints.FreezeRotationZ;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Success shows the profile, hides the login button and grants the one-time prize; failure
    /// shows the login button and, mid-run, still shows the next friend score.
    /// </summary>
    void OnAuthenticated(bool sucess)
    {
        _gameStartUIController.ShowProfileImage(sucess);
        if (sucess)
        {
            _gameStartUIController.HideFBLoginButton();
            GiveUserLoginPrize();
        }
        else
        {
            _gameStartUIController.ShowFBLoginButton();
        }
        if (!sucess && CurrentScreen == ScreenState.Game)
        {
            _hudUIController.ShowNextFriendScore(_score);
        }

        if (NinjaAnalyticsManager.Instance != null)
        {
            NinjaAnalyticsManager.Instance.UserSocialAuthenticated(sucess, "Home");
        }
    }

    /// <summary>
    /// The prize is granted once per install, guarded by a PlayerPrefs flag set before the currency
    /// is added.
    /// </summary>
    private void GiveUserLoginPrize()
    {
        if (RunnerApp.Instance != null)
        {
            bool prizeGiven = PlayerPrefs.GetInt(PrizeGivenLoginSaveKey, 0) == 1;
            if (prizeGiven == false)
            {
                PlayerPrefs.SetInt(PrizeGivenLoginSaveKey, 1);
                RunnerApp.Instance.PlayerProfile.SoftCurrency += GetSocialLoginPrize();
            }
        }
    }

    /// <summary>
    /// If the online score fails to load, the local score is reported. On a successful load with a
    /// local and online conflict: an online score of 0 is simply overwritten, otherwise the game
    /// pauses and a popup shows both scores, where the left button keeps the online score and the
    /// right keeps the local one. The popup is shown once until the next app pause.
    /// </summary>
    void OnEventScoreLoaded(bool sucess)
    {
        if(sucess == false && RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.PlayerProfile != null)
        {
            RunnerSocialManager.Instance.ReportScore();
        }

        if (sucess && RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.PlayerProfile != null)
        {
            if (RunnerSocialManager.Instance.ScoreMismatchPopupDisplayed == false && RunnerSocialManager.Instance.ScoreConflict())
            {
                if (RunnerSocialManager.Instance.PlayerProfile.Score.value == 0)
                {
                    ReportScore();
                }
                else
                {
                    RunnerSocialManager.Instance.ScoreMismatchPopupDisplayed = true;
                    PauseGame();

                    if (NinjaAnalyticsManager.Instance != null)
                    {
                        NinjaAnalyticsManager.Instance.ShowScoreConflictPopup();
                    }

                    var msg = string.Format(Localization.Localize(scoreAlertPopupMessageTextId), RunnerApp.Instance.PlayerProfile.Score, RunnerSocialManager.Instance.PlayerProfile.Score.value);
                    _popupController.ShowPopup(scoreAlertPopupTitleTextId, msg, scoreAlertPopupLeftButtonTextId, scoreAlertPopupRightButtonTextId);
                    _popupController.EventLeftButtonClick += OnKeepOnline;
                    _popupController.EventRightButtonClick += OnKeepLocal;
                }
            }
            else
            {
                _hudUIController.ShowNextFriendScore(_score);
                UpdateScoreDependentUI();
            }
        }
    }

    void UpdateScoreDependentUI()
    {
        if (CurrentScreen == ScreenState.Result)
        {
            _endGameUIController.ShowFriendsList();
        }
        else if (CurrentScreen == ScreenState.Home)
        {
            _leaderboardUIController.ShowFriendsList();
        }
    }

    /// <summary>
    /// The local best is sent only when it beats the online score. The friend score and leaderboard
    /// lists are refreshed either way.
    /// </summary>
    void ReportScore()
    {
        if (RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.PlayerProfile != null
            && RunnerSocialManager.Instance.PlayerProfile.Score != null)
        {
            if (RunnerApp.Instance.PlayerProfile.Score > (int)RunnerSocialManager.Instance.PlayerProfile.Score.value)
            {
                RunnerSocialManager.Instance.ReportScore();
            }
        }

        _hudUIController.ShowNextFriendScore(_score);
        UpdateScoreDependentUI();
    }

    void OnKeepLocal()
    {
        ReportScore();
        _popupController.EventLeftButtonClick -= OnKeepOnline;
        _popupController.EventRightButtonClick -= OnKeepLocal;
    }

    /// <summary>
    /// Replaces the local best with the online score, saves it and refreshes the score shown on the
    /// start and pause screens.
    /// </summary>
    void OnKeepOnline()
    {
        if (RunnerSocialManager.Instance != null && RunnerSocialManager.Instance.PlayerProfile != null
            && RunnerSocialManager.Instance.PlayerProfile.Score != null)
        {
            RunnerApp.Instance.PlayerProfile.Score = (int)RunnerSocialManager.Instance.PlayerProfile.Score.value;
            RunnerApp.Instance.SaveGame();
            _gameStartUIController.ShowScore();
            _pauseUIController.ShowScore();
        }

        _hudUIController.ShowNextFriendScore(_score);
        UpdateScoreDependentUI();

        _popupController.EventLeftButtonClick -= OnKeepOnline;
        _popupController.EventRightButtonClick -= OnKeepLocal;
    }

    /// <summary>
    /// Re-shows the fixed power-up button if any remain, flashes the screen, notifies the power-up
    /// controller of a collision, and returns the position of a freshly inserted empty chunk to the
    /// movement controller.
    /// </summary>
    Vector3 OnRetriveEmptyChunk()
    {
        if (RunnerApp.Instance != null && _currentPowerUpFixed != null)
        {
            int powerUpFixedQuant = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_currentPowerUpFixed);
            if(powerUpFixedQuant > 0)
            {
                _hudUIController.ShowPowerUpButtonFixed(_currentPowerUpFixed, powerUpFixedQuant);
            }
        }
        _hudUIController.FlashScreen(.5f);
        _powerUpController.CollisionOccurred();
        return _levelController.InsertEmptyChunk();
    }

    /// <summary>
    /// The two timed buttons close after _powerUpButtonEnableForSeconds; the fixed button below has
    /// no timeout.
    /// </summary>
    void EnablePowerUpButtonOne(PowerUp powerUp, int count)
    {
        if (powerUp != null)
        {
            _currentPowerUpOne = powerUp;
            _hudUIController.ShowPowerUpButtonOne(powerUp, count);
            _hudUIController.ActivePowerUpButtonOneDisableDelay(_powerUpButtonEnableForSeconds);
        }
    }

    void EnablePowerUpButtonTwo(PowerUp powerUp, int count)
    {
        if (powerUp != null)
        {
            _currentPowerUpTwo = powerUp;
            _hudUIController.ShowPowerUpButtonTwo(powerUp, count);
            _hudUIController.ActivePowerUpButtonTwoDisableDelay(_powerUpButtonEnableForSeconds);
        }
    }

    void EnablePowerUpButtonFixed(PowerUp powerUp, int count)
    {
        if (powerUp != null)
        {
            _currentPowerUpFixed = powerUp;
            _hudUIController.ShowPowerUpButtonFixed(powerUp, count);
        }
    }

    /// <summary>
    /// Using a power-up spends one from the saved profile and saves at once.
    /// </summary>
    void PowerUpButtonOnePressed()
    {
        if (_hudUIController.isPowerUpButtonOneEnabled())
        {
            _powerUpController.Use(_currentPowerUpOne);
            _hudUIController.HidePowerUpButtonOne();

            int quantity = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_currentPowerUpOne) - 1;
            RunnerApp.Instance.PlayerProfile.SetPowerUpQuantity(_currentPowerUpOne, quantity);
            RunnerApp.Instance.SaveGame();
        }
    }

    void PowerUpButtonTwoPressed()
    {
        if (_hudUIController.isPowerUpButtonTwoEnabled())
        {
            _powerUpController.Use(_currentPowerUpTwo);
            _hudUIController.HidePowerUpButtonTwo();

            int quantity = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_currentPowerUpTwo) - 1;
            RunnerApp.Instance.PlayerProfile.SetPowerUpQuantity(_currentPowerUpTwo, quantity);
            RunnerApp.Instance.SaveGame();
        }
    }

    /// <summary>
    /// The fixed button stays while quantity remains, with a cooldown equal to the power-up's
    /// active time plus 1 s for time-based power-ups, or 1 s otherwise. For example a 10 s power-up
    /// with 2 owned leaves 1 and a 11 s cooldown.
    /// </summary>
    void PowerUpButtonFixedPressed()
    {
        if (_hudUIController.isPowerUpButtonFixedEnabled())
        {
            _powerUpController.Use(_currentPowerUpFixed);
            int quantity = RunnerApp.Instance.PlayerProfile.GetPowerUpQuantity(_currentPowerUpFixed) - 1;
            RunnerApp.Instance.PlayerProfile.SetPowerUpQuantity(_currentPowerUpFixed, quantity);
            if (quantity == 0)
            {
                _hudUIController.HidePowerUpButtonFixed();
            }
            else
            {
                _hudUIController.ShowPowerUpButtonFixed(_currentPowerUpFixed, quantity);

                PlayerProfile player = RunnerApp.Instance != null ? RunnerApp.Instance.PlayerProfile : null;

                if (_currentPowerUpFixed is TimeBasedPowerUp)
                {
                    TimeBasedPowerUp timeBased = _currentPowerUpFixed as TimeBasedPowerUp;
                    _hudUIController.ActivePowerUpButtonFixedCooldown(timeBased.GetActiveTime(player) + 1);
                }
                else
                {
                    _hudUIController.ActivePowerUpButtonFixedCooldown(1);
                }
            }
            RunnerApp.Instance.SaveGame();
        }
    }

    /// <summary>
    /// The wait message opens only if the store accepted the request; the callback closes it and
    /// shows the success or failure popup.
    /// </summary>
    void RestorePastPurchases()
    {
        if (StoreManager.Instance != null)
        {
            bool request = StoreManager.Instance.RestorePurchases(delegate(bool success)
            {
                _waiMessageController.gameObject.SetActive(false);
                if (success)
                {
                    _popupController.ShowPopup(_storeRestorePurchaseSucessTitleTextId, _storeRestorePurchaseSucessMessageTextId, _popupController.PopupOkTextId);
                }
                else
                {
                    _popupController.ShowPopup(_storeRestorePurchaseFailTitleTextId, _storeRestorePurchaseFailMessageTextId, _popupController.PopupOkTextId);
                }
            });

            if (request)
            {
                _waiMessageController.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns to Game, hides the revive window, shows the HUD, revives the runner and restarts the
    /// music.
    /// </summary>
    void OnRevive()
    {
        CurrentScreen = ScreenState.Game;
        _reviveUIController.Hide();
        _hudUIController.gameObject.SetActive(true);
        _movementController.Revive();

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBGM(VillageBG, 0.1f, true);
        }
    }

    /// <summary>
    /// Declining revive continues to the mystery box or results flow.
    /// </summary>
    void OnReviveContinue()
    {
        _reviveUIController.Hide();
        ContinueEndGame();
    }

    /// <summary>
    /// Only hides the coin visuals; the coin objects stay in the chunks.
    /// </summary>
    void ClearCoins(List<LevelChunk> chunks)
    {
        foreach (LevelChunk chunk in chunks)
        {
            Coin[] coins = chunk.gameObject.GetComponentsInChildren<Coin>();
            foreach (Coin coin in coins)
            {
                coin.EnableVisual(false);
            }
        }
    }

    /// <summary>
    /// Falls back to the default character, and when the profile has none it also saves the default
    /// as owned and equipped. The prefab name is written to the instance because Instantiate
    /// appends "(Clone)"; the name check then skips a respawn when the same character is still
    /// equipped.
    /// </summary>
    void SpawnCharacter()
    {
        CharacterData equipedCharacter = null;
        if (RunnerApp.Instance != null)
        {
            equipedCharacter = RunnerApp.Instance.PlayerProfile.GetEquippedCharacter();
            if (equipedCharacter == null)
            {
                RunnerApp.Instance.PlayerProfile.SetCharacterOwned(_defaultCharacterData, true);
                RunnerApp.Instance.PlayerProfile.SetCharacterEquipped(_defaultCharacterData, true);
                RunnerApp.Instance.SaveGame();
            }
        }

        if (equipedCharacter == null)
        {
            equipedCharacter = _defaultCharacterData;
        }

        if (_character == null || (_character != null && _character.name != equipedCharacter.CharacterPrefab.name))
        {
            Destroy(_character);
            Destroy(_characterUI1);
            Destroy(_characterUI2);
            _character = Instantiate(equipedCharacter.CharacterPrefab) as GameObject;
            _character.name = equipedCharacter.CharacterPrefab.name;
            _character.transform.parent = _movementController.gameObject.transform;
            _character.transform.localPosition = Vector3.zero;
            _movementController.GetComponent<AnimationController>().SetAnimator(_character.GetComponent<Animator>());

            _characterUI1 = Instantiate(equipedCharacter.CharacterUIPrefab) as GameObject;
            // Setting transform.parent keeps world placement, so the prefab's local position,
            // rotation and scale are copied back onto both UI copies.
            _characterUI1.transform.parent = _pauseUIController.gameObject.transform;
            _characterUI1.transform.localPosition = equipedCharacter.CharacterUIPrefab.transform.localPosition;
            _characterUI1.transform.localRotation = equipedCharacter.CharacterUIPrefab.transform.localRotation;
            _characterUI1.transform.localScale = equipedCharacter.CharacterUIPrefab.transform.localScale;

            _characterUI2 = Instantiate(equipedCharacter.CharacterUIPrefab) as GameObject;
            _characterUI2.transform.parent = _endGameUIController.gameObject.transform;
            _characterUI2.transform.localPosition = equipedCharacter.CharacterUIPrefab.transform.localPosition;
            _characterUI2.transform.localRotation = equipedCharacter.CharacterUIPrefab.transform.localRotation;
            _characterUI2.transform.localScale = equipedCharacter.CharacterUIPrefab.transform.localScale;

            ApplyCharacterAbility(equipedCharacter.Ability);
        }
    }

    /// <summary>
    /// Sets only jump count and speed cap: double-jump abilities give 2 jumps, faster ones a 1.2
    /// cap, Slower a 0.8 cap, and the others keep 1 jump and 1.0.
    /// </summary>
    void ApplyCharacterAbility(CharacterData.CharacterAbility ability)
    {
        switch (ability)
        {
            case CharacterData.CharacterAbility.None:
                _movementController.MaxJumps = 1;
                _movementController.MaxSpeedMultiplier = 1f;
                break;
            case CharacterData.CharacterAbility.DoubleJump:
                _movementController.MaxJumps = 2;
                _movementController.MaxSpeedMultiplier = 1f;
                break;
            case CharacterData.CharacterAbility.Faster:
                _movementController.MaxJumps = 1;
                _movementController.MaxSpeedMultiplier = 1.2f;
                break;
            case CharacterData.CharacterAbility.Slower:
                _movementController.MaxJumps = 1;
                _movementController.MaxSpeedMultiplier = 0.8f;
                break;
            case CharacterData.CharacterAbility.Resistent:
                _movementController.MaxJumps = 1;
                _movementController.MaxSpeedMultiplier = 1f;
                break;
            case CharacterData.CharacterAbility.FasterAndDoubleJump:
                _movementController.MaxJumps = 2;
                _movementController.MaxSpeedMultiplier = 1.2f;
                break;
            case CharacterData.CharacterAbility.FasterDoubleCoinsDoubleJump:
                _movementController.MaxJumps = 2;
                _movementController.MaxSpeedMultiplier = 1.2f;
                break;
        }
    }
}
