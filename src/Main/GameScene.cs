/*
 * Assembles the Game scene from a finished GameData: first the controllers, then the player and
 * its effects, then the level, power-up, curvature, camera, light, shadow and follower objects.
 * Next it builds the UI tree through the nested Ui class. Last, one Build.Set call on
 * RunnerController passes every reference and text key, so everything it names must already exist.
 * Inside Ui, the popup, wait message and mystery box are built before the screens that refer to
 * them, and the store is built last.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Game scene: RunnerController and everything its serialized fields name, set as the scene file would set them.
/// UI buttons are named objects whose UIButtonMessage sends the method the code expects.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// data must be fully constructed: its sounds, offers, store categories and coin packs are all
	/// read here.
	/// </summary>
	public static void Load(GameData data)
	{
		Transform world = Build.Go("World").transform;
		GameObject controllers = Build.Go("GameControllers");
		// RunnerController is added with AddComponent and gets no fields until the final Set call.
		RunnerController runner = controllers.AddComponent<RunnerController>();
		InputController input = Build.Add<InputController>(controllers);
		Build.Add<SceneGameObjectPool>(controllers);
		MissionsController missions = Build.Add<MissionsController>(controllers);
		Build.Add<ServerFileLoader>(controllers);

		// The player: CharacterController, MovementController, AnimationController, the projectile thrower and the feedback effects.
		GameObject player = Build.Go("Player", world);
		// Layer 8 is the player layer, apart from the pickup layer 2 and the UI layer 5.
		player.layer = 8;
		// With a centre at y 1 and a height of 2, the capsule spans 0 to 2, so the player's feet
		// rest on the chunk ground top at y = 0.
		Build.Add<CharacterController>(player, "center", new Vector3(0f, 1f, 0f), "height", 2f, "radius", 0.5f);
		Transform powerUpEffect = EffectObject(player.transform, "PowerUpFeedback", "PowerUpFeedback");
		Transform coinEffect = EffectObject(player.transform, "CoinFeedback", "CoinFeedback", "CoinFeedbackFly");
		// One anchor at body height serves as both the power-up feedback parent and the FX parent.
		Transform feedbackParent = Build.Go("PowerUpFeedbackParent", player.transform, 0f, 1f, 0f).transform;
		ParticleSystem spawnEffect = Build.Add<ParticleSystem>("InvencibleSpawnEffect", player.transform);
		// The shuriken is a template under Prefabs on layer 2, with a gravity-free rigidbody.
		GameObject projectile = Build.Go("Shuriken", data.Prefabs);
		projectile.layer = 2;
		Build.Add<SphereCollider>(projectile, "radius", 0.3f);
		Build.Add<Rigidbody>(projectile, "useGravity", false);
		Build.Add<ProjectileController>(projectile, "_visualTransform", Build.Go("Visual", projectile.transform).transform, "_hitWallSound", data.Sounds["HitWall"]);
		ProjectileThrower thrower = Build.Add<ProjectileThrower>("ProjectileThrower", player.transform, "_projectileController", projectile.GetComponent<ProjectileController>(),
			"_throwSound", data.Sounds["Throw"]);
		// The throw origin sits 1 up and 1 ahead of the thrower.
		Build.Set(thrower, "_origin", Build.Go("Origin", thrower.transform, 0f, 1f, 1f).transform);
		MovementController movement = Build.Add<MovementController>(player, "_inputController", input, "_projectileThrower", thrower,
			"_collectPowerUpEffect", powerUpEffect, "_collectCoinEffect", coinEffect, "_powerUpFeedbackParent", feedbackParent, "_powerUpFXParent", feedbackParent,
			"_invencibleSpawnEffect", spawnEffect, "_strafeAcceleration", 200f, "_maxStrafeSpeed", 15f, "_autoMaxSpeedCurve", Build.Curve(0f, 1f, 5f, 1.25f), "_playAgainChunkCurve", Build.Curve(0f, 0f, 1f, 1f));
		Build.Add<AnimationController>(player);
		// The bot controller is added disabled.
		Build.Add<BotAIController>(player, "_movementController", movement, "_inputInterface", input, "_enabled", false);

		// The level: the chunk the player stands on, and the chunk sequences.
		LevelChunk initial = Object.Instantiate(data.EmptyChunk, new Vector3(0f, 0f, -30f), Quaternion.identity) as LevelChunk;
		// The starting EmptyChunk is 60 long and placed at z -30, so it spans -30 to 30, with the
		// player at its middle and its connector at z = 30.
		initial.transform.parent = world;
		// The look-ahead and look-behind distances, 120 and 45, are in the same units as chunk
		// lengths: 120 is two empty chunks or three 40-unit chunks.
		LevelController level = Build.Add<LevelController>("LevelController", world, "_initialChunkInstance", initial, "_emptyChunkPrefab", data.EmptyChunk,
			"_landZoneChunkPrefab", data.LandZoneChunk, "_flyingChunksPrefabs", data.FlyingChunks, "_chunkSequences", data.Sequences,
			"_lookAheadDistance", 120f, "_lookBehindDistance", 45f, "_playerTransform", player.transform, "_movementController", movement);

		GameObject powerUps = Build.Go("PowerUpController", world);
		PowerUpController powerUpController = Build.Add<PowerUpController>(powerUps, "_moveController", movement);
		// The sound listener shares the power-up controller's object.
		Build.Add<PowerUpSoundListener>(powerUps);
		// The magnet controller follows the player and starts disabled.
		Build.Add<MagnetController>("MagnetController", world, "_target", player.transform, "_enabled", false);

		GameObject curvature = Build.Go("Curvature", world);
		// The curvature object holds the left and right curve clips; the chunk curve trigger
		// carries a clip of the same name, built separately.
		Build.Add<Animation>(curvature, "clips", new List<AnimationClip> { Build.Clip("CurveLeft", 2f), Build.Clip("CurveRight", 2f) });
		Build.Add<CurvatureController>(curvature, "_curveSourceTransform", player.transform);
		// The curve chance controller gets its own object under World.
		CurveChanceController curveChance = Build.Add<CurveChanceController>("CurveChance", world, "_chanceCurve", Build.Curve(0f, 0f, 30f, 1f));

		// Camera, light, shadow and the companion.
		GameObject cameraObject = Build.Go("Main Camera", world, 0f, 5f, -9f);
		// The MainCamera tag lets Camera.main find this camera.
		cameraObject.tag = "MainCamera";
		Build.Add<Camera>(cameraObject);
		Build.Add<Animation>(cameraObject, "clips", new List<AnimationClip> { Build.Clip("CameraIdle", 1f), Build.Clip("CameraIntro", 0.5f) });
		Build.Add<CharacterCamera>(cameraObject, "_target", player.transform, "_introToFollow", Build.Curve(0f, 0f, 0.5f, 1f));
		GameObject light = Build.Go("CharacterLight", world, 0f, 10f, 0f);
		Build.Add<Light>(light);
		Transform lightTarget = Build.Go("LightTarget", world).transform;
		// The character light is given a target transform whose rotation is Euler (50, -30, 0).
		lightTarget.rotation = Quaternion.Euler(50f, -30f, 0f);
		CharacterLight characterLight = Build.Add<CharacterLight>(light, "_targetLight", lightTarget, "_interpolationCurve", Build.Curve(0f, 0f, 1f, 1f));
		GameObject shadow = Build.Go("BlobShadow", world);
		Build.Add<MeshRenderer>(shadow);
		BlobShadow blobShadow = Build.Add<BlobShadow>(shadow, "_target", player.transform);
		// The follower starts 6 units behind the player.
		GameObject follower = Build.Go("Follower", world, 0f, 0f, -6f);
		CharacterFollower characterFollower = Build.Add<CharacterFollower>(follower, "_target", player.transform);
		FollowerAnimationController followerAnimation = Build.Add<FollowerAnimationController>(follower, "_animator", Build.Add<Animator>(follower));

		// Ui is built after the world objects because its buttons send messages to runner, and
		// several of its screens read GameData.
		Ui ui = new Ui(data, runner);
		// The final wiring: Offers[0] is both the single-time home offer and the first entry of
		// the offer list, and the offer frequency table is 3, 5, 10.
		Build.Set(runner, "_inputController", input, "_movementController", movement, "_characterLight", characterLight, "_characterShadow", blobShadow,
			"_levelController", level, "_hudUIController", ui.Hud, "_pauseUIController", ui.Pause, "_endGameUIController", ui.End, "_storeUIController", ui.Store,
			"_settingsUIController", ui.Settings, "_tutorialController", ui.Tutorial, "_gameStartUIController", ui.Start, "_powerUpController", powerUpController,
			"_popupController", ui.Popup, "_characterFollower", characterFollower, "_followerAnimationController", followerAnimation, "_waiMessageController", ui.Wait,
			"_misteryBoxUIController", ui.MisteryBox, "_reviveUIController", ui.Revive, "_curveChanceController", curveChance,
			"_serverFileLoader", controllers.GetComponent<ServerFileLoader>(), "_offerItemUIController", ui.Offer, "_AdController", Build.Add<AdController>(controllers),
			"_leaderboardUIController", ui.Leaderboard, "_missionsController", missions, "_missionsPopupController", ui.Missions,
			"_storeRestorePurchaseSucessTitleTextId", "storeRestorePurchaseSucessTitle", "_storeRestorePurchaseSucessMessageTextId", "storeRestorePurchaseSucessMessage",
			"_storeRestorePurchaseFailTitleTextId", "storeRestorePurchaseFailTitle", "_storeRestorePurchaseFailMessageTextId", "storeRestorePurchaseFailMessage",
			"_powerUpHeadStart", data.UltraSpeed, "_powerUpScoreMultiplier", data.ScoreMultiplier, "_powerUpInvencible", data.Invencible,
			"_defaultCharacterData", data.DefaultCharacter, "_singleTimeHomeOfferItem", data.Offers[0], "_offerItens", data.Offers, "_offerFrequencyTable", new[] { 3, 5, 10 },
			"_exitGameTitleTextId", "exitGameTitle", "_exitGameMessageTextId", "exitGameMessage");
	}

	private static Transform EffectObject(Transform parent, string name, params string[] clips)
	{
		// Each clip is 0.5 seconds long; the effect object sits 1 unit up on the player.
		var list = new List<AnimationClip>();
		foreach (string clip in clips)
			list.Add(Build.Clip(clip, 0.5f));
		GameObject go = Build.Go(name, parent, 0f, 1f, 0f);
		Build.Add<Animation>(go, "clips", list);
		return go.transform;
	}

	/// <summary>
	/// The UI, far from the level so that its colliders never meet the player.
	/// </summary>
	private class Ui
	{
		/// <summary>
		/// Each public field is filled by the constructor and then read by GameScene.Load for the
		/// RunnerController wiring.
		/// </summary>
		public GameHudUIController Hud;
		public GamePauseUIController Pause;
		public GameEndUIController End;
		public GameStartUIController Start;
		public StoreUIController Store;
		public SettingsUIController Settings;
		public TutorialController Tutorial;
		public PopupController Popup;
		public WaitMessagePopupController Wait;
		public MisteryBoxUIController MisteryBox;
		public ReviveUIController Revive;
		public OfferItemUIController Offer;
		public LeaderboardUIController Leaderboard;
		public MissionsPopupController Missions;

		/// <summary>
		/// _data supplies sounds, store items and coin packs; _root parents every screen; _prefabs
		/// holds templates.
		/// </summary>
		private readonly GameData _data;
		private readonly Transform _root;
		private readonly Transform _prefabs;

		public Ui(GameData data, RunnerController runner)
		{
			_data = data;
			GameObject root = Build.Go("UI Root", null, 10000f, 10000f, 0f);
			root.layer = 5;
			_root = root.transform;
			GameObject prefabs = Build.Go("UIPrefabs", _root);
			// Templates are kept under this inactive object so they never show; they are the
			// mission item, store list items, category, vertical list and prize visuals.
			prefabs.SetActive(false);
			_prefabs = prefabs.transform;

			// Popup, Wait and MisteryBox are built first because the revive, offer and store
			// screens take them as fields.
			Popup = BuildPopup();
			Wait = Screen<WaitMessagePopupController>("WaitMessage");
			Label(Wait.transform, "WaitLabel", "waitMessage");
			MisteryBox = BuildMisteryBox();

			Start = Screen<GameStartUIController>("StartUI");
			// The login button sends FacebookLogIn to runner; its object also carries the
			// login-prize label.
			GameObject fbButton = Button(Start.transform, "FacebookLoginButton", runner, "FacebookLogIn").gameObject;
			Build.Set(Start, "_bestScoreLabel", Label(Start.transform, "BestScore"), "_fbLoginButton", fbButton,
				"_loginPrizeLabel", Label(fbButton.transform, "LoginPrize"), "_profileImage", Build.Add<UITexture>("ProfileImage", Start.transform));
			Label(Start.transform, "TapToStart", "tapToStart");
			Button(Start.transform, "HomeStoreButton", runner, "ShowStore");
			Button(Start.transform, "SettingsButton", runner, "ShowSettings");
			Button(Start.transform, "HomeMissionsButton", runner, "ShowMissionsPopup");
			Button(Start.transform, "RankingButton", runner, "ShowRanking");
			Button(Start.transform, "InviteButton", runner, "FacebookInvite");
			// On the start screen, UIKeyButtonMessage sends ExitGame to runner.
			Build.Add<UIKeyButtonMessage>(Start.gameObject, "target", runner.gameObject, "functionName", "ExitGame");

			Hud = BuildHud(runner);
			Pause = Screen<GamePauseUIController>("PauseUI");
			Build.Set(Pause, "_scoreLabel", Label(Pause.transform, "PauseScore"), "_coinsLabel", Label(Pause.transform, "PauseCoins"),
				"_bestScoreLabel", Label(Pause.transform, "PauseBestScore"));
			Button(Pause.transform, "ResumeButton", runner, "TogglePause");
			// On the pause screen, the same key component sends TogglePause, matching the resume
			// button.
			Build.Add<UIKeyButtonMessage>(Pause.gameObject, "target", runner.gameObject, "functionName", "TogglePause");
			Button(Pause.transform, "PauseHomeButton", runner, "Home");
			Button(Pause.transform, "PauseRestartButton", runner, "Restart");

			Revive = Screen<ReviveUIController>("ReviveUI");
			Build.Set(Revive, "_amountLabel", Label(Revive.transform, "ReviveAmount"), "_popupController", Popup, "_waiMessageController", Wait,
				"_revivesOfferPacks", data.RevivePacks, "_purchaseSucess", data.Sounds["Purchase"],
				"_storeNoEnoughRevivesTitleTextId", "storeNoEnoughRevivesTitle", "_storeNoEnoughRevivesMessageTextId", "storeNoEnoughRevivesMessage",
				"_storePurchaseFailTitleTextId", "storePurchaseFailTitle", "_storePurchaseFailMessageTextId", "storePurchaseFailMessage");
			// The revive buttons message the revive screen itself, not runner.
			Button(Revive.transform, "ReviveButton", Revive, "OnReviveButton");
			Button(Revive.transform, "ReviveContinueButton", Revive, "OnReviveContinueButton");

			Leaderboard = BuildLeaderboard("Leaderboard", _root);
			Button(Leaderboard.transform, "LeaderboardCloseButton", Leaderboard, "Hide");

			End = Screen<GameEndUIController>("EndUI");
			GameObject buttons = Build.Go("EndButtons", End.transform);
			// The continue button is kept so the end screen can show or hide it apart from the
			// other buttons.
			GameObject continueButton = Button(buttons.transform, "ContinueStoreButton", runner, "ShowStoreResultContinue").gameObject;
			Button(buttons.transform, "EndRestartButton", runner, "Restart");
			Button(buttons.transform, "EndHomeButton", runner, "Home");
			Button(buttons.transform, "EndStoreButton", runner, "ShowStore");
			Button(buttons.transform, "UpgradesButton", runner, "ShowStoreUpgrades");
			Button(buttons.transform, "EndMissionsButton", runner, "ShowMissionsPopup");
			LeaderboardUIController friends = BuildLeaderboard("EndFriends", End.transform);
			// BuildLeaderboard deactivates every board; the friends list is reactivated because it
			// is shown as part of the end screen.
			friends.gameObject.SetActive(true);
			Build.Set(End, "_scoreLabel", Label(End.transform, "EndScore"), "_coinsLabel", Label(End.transform, "EndCoins"),
				"_bestScoreLabel", Label(End.transform, "EndBestScore"), "_totalCoinsLabel", Label(End.transform, "EndTotalCoins"),
				"_missionCompletedMark", Label(End.transform, "MissionCompleted", "missionCompleted").gameObject, "_continueButton", continueButton,
				"_buttons", buttons, "_friendsList", friends);

			Settings = Screen<SettingsUIController>("SettingsUI");
			// The checkboxes send their events to the settings screen's object.
			Build.Set(Settings, "_musicCheckBox", Checkbox(Settings.transform, "MusicCheckbox", "OnActivateMusic"),
				"_sfxCheckBox", Checkbox(Settings.transform, "SfxCheckbox", "OnActivateSFX"), "_buildNumberLabel", Label(Settings.transform, "BuildNumber"),
				"_logoutButton", Button(Settings.transform, "FacebookLogoutButton", runner, "FacebookLogOut"));
			Button(Settings.transform, "SettingsCloseButton", runner, "HideSettings");
			Button(Settings.transform, "RestorePurchasesButton", runner, "RestorePastPurchases");

			Tutorial = Build.Add<TutorialController>("Tutorial", _root);
			GameObject tryAgain = Label(Tutorial.transform, "TryAgainMessage", "tryAgain").gameObject;
			// Hidden until the tutorial shows it.
			tryAgain.SetActive(false);
			Build.Set(Tutorial, "_tryAgainMessage", tryAgain);

			Missions = Screen<MissionsPopupController>("MissionsPopup");
			// The mission list template lives under _prefabs, with a thin collider 0.2 deep.
			GameObject missionItem = Build.Go("MissionListItem", _prefabs);
			Build.Add<BoxCollider>(missionItem, "size", new Vector3(1f, 0.2f, 1f));
			Build.Add<MissionListItem>(missionItem, "_iconComplete", Build.Sprite(missionItem.transform, "Done"), "_iconNotComplete", Build.Sprite(missionItem.transform, "Open"),
				"_descriptionLabel", Label(missionItem.transform, "MissionText"), "_background", Build.Sprite(missionItem.transform, "MissionBackground"));
			Build.Set(Missions, "_listAnchor", Build.Go("MissionList", Missions.transform).transform, "_missionListItem", missionItem,
				"_missionSetRewardLabel", Label(Missions.transform, "MissionReward"));
			Button(Missions.transform, "MissionsCloseButton", runner, "HideMissionsPopup");

			Offer = Screen<OfferItemUIController>("OfferUI");
			Build.Set(Offer, "_popupController", Popup, "_waiMessageController", Wait, "_purchaseSucess", data.Sounds["Purchase"],
				"_storePurchaseFailTitleTextId", "storePurchaseFailTitle", "_storePurchaseFailMessageTextId", "storePurchaseFailMessage",
				"_itemTexture", Build.Add<UITexture>("OfferImage", Offer.transform), "_description", Label(Offer.transform, "OfferDescription"),
				"_priceLabel", Label(Offer.transform, "OfferPrice"), "_coinSprite", Build.Sprite(Offer.transform, "OfferCoin"),
				"_buyButton", Button(Offer.transform, "OfferBuyButton", Offer, "ItemClick"), "_freeButton", Button(Offer.transform, "OfferFreeButton", Offer, "ItemClick"));
			Button(Offer.transform, "OfferCloseButton", Offer, "Close");

			Store = BuildStore(runner);
		}

		private T Screen<T>(string name) where T : Component
		{
			// Every screen is parented to _root and deactivated, so screens start hidden.
			T screen = Build.Add<T>(name, _root);
			screen.gameObject.SetActive(false);
			return screen;
		}

		private static UILabel Label(Transform parent, string name, string textId = "")
		{
			return Build.Label(parent, name, Localization.Localize(textId));
		}

		private static UIImageButton Button(Transform parent, string name, Component target, string function)
		{
			// Build.Button wires the target and function, and each button also gets a child label
			// named name + "Label", localized with the button's own name as the key.
			UIImageButton button = Build.Button(parent, name, target, function);
			Label(button.transform, name + "Label", name);
			return button;
		}

		private static UICheckbox Checkbox(Transform parent, string name, string function)
		{
			// The event receiver is the parent's object, so the function is sent to the screen the
			// checkbox sits on.
			UICheckbox checkbox = Build.Add<UICheckbox>(name, parent, "eventReceiver", parent.gameObject, "functionName", function);
			Build.Add<BoxCollider>(checkbox.gameObject);
			return checkbox;
		}

		private PopupController BuildPopup()
		{
			PopupController popup = Screen<PopupController>("Popup");
			Transform t = popup.transform;
			UIImageButton left = Button(t, "PopupLeftButton", popup, "OnLeftButtonClick"), right = Button(t, "PopupRightButton", popup, "OnRightButtonClick"),
				middle = Button(t, "PopupMiddleButton", popup, "OnMiddleButtonClick");
			// The button labels are found with GetComponentInChildren, which returns the label
			// that Button added to each one.
			return Build.Set(popup, "_titleLabel", Label(t, "PopupTitle"), "_textLabel", Label(t, "PopupText"), "_leftButton", left, "_rightButton", right,
				"_middleButton", middle, "_leftButtonLabel", left.GetComponentInChildren<UILabel>(), "_rightButtonLabel", right.GetComponentInChildren<UILabel>(),
				"_middleButtonLabel", middle.GetComponentInChildren<UILabel>(), "_popupYesTextId", "popupYes", "_popupNoTextId", "popupNo", "_popupOkTextId", "popupOk");
		}

		private MisteryBoxUIController BuildMisteryBox()
		{
			MisteryBoxUIController box = Screen<MisteryBoxUIController>("MisteryBoxUI");
			Transform t = box.transform;
			// The collider and UIButtonMessage make a tap anywhere on the box screen send
			// MisteryBoxTap to itself.
			Build.Add<BoxCollider>(box.gameObject);
			Build.Add<UIButtonMessage>(box.gameObject, "target", box.gameObject, "functionName", "MisteryBoxTap");
			GameObject flash = Build.Go("ScreenFlash", t);
			flash.SetActive(false);
			GameObject animatorObject = Build.Go("Box", t);
			// The box goes Idle to Open when the Open parameter is true and returns to Idle, each
			// transition taking 0.25 seconds.
			Animator animator = Build.Add<Animator>(animatorObject, "stateLength", 0.5f, "transitions", new List<AnimatorTransition>
			{
				Build.Data<AnimatorTransition>("from", "Idle", "to", "Open", "parameter", "Open", "value", true, "duration", 0.25f),
				Build.Data<AnimatorTransition>("from", "Open", "to", "Idle", "duration", 0.25f)
			});
			GameObject pop = Build.Go("ItemPopAnchor", t);
			Build.Add<Animation>(pop, "clips", new List<AnimationClip> { Build.Clip("ItemPop", 0.5f) }, "clip", Build.Clip("ItemPop", 0.5f));
			var prizes = new List<MisteryBoxUIController.MisteryBoxPrize>();
			// Prize chances add up to 1.0, paired by index with the items below.
			float[] chances = { 0.4f, 0.3f, 0.2f, 0.1f };
			// Categories[1] is the power-ups category, so Items[0], [3] and [1] are the head
			// start, single Revive and score-multiplier pack, plus the small coin pack; this
			// depends on the order in GameData.BuildStore.
			StoreItemData[] items = { _data.Store.Categories[1].Items[0], _data.Store.Categories[1].Items[3], _data.Store.Categories[1].Items[1], _data.CoinPacks[0] };
			for (int i = 0; i < items.Length; i++)
				prizes.Add(Build.Data<MisteryBoxUIController.MisteryBoxPrize>("_item", items[i], "_itemVisual", Build.Go(items[i].name + "Prize", _prefabs), "_chance", chances[i]));
			return Build.Set(box, "_prizes", prizes.ToArray(), "_screenFlash", Build.Add<GameObjectToggle>(box.gameObject, "_target", flash), "_boxAnimator", animator,
				"_itemPopAnchor", pop, "_tapToOpenLabel", Label(t, "TapToOpen"), "_itemNameLabel", Label(t, "PrizeName"), "_tapToOpenTextId", "tapToOpen",
				"_tapToContinueTextId", "tapToContinue", "_softCurrencyLabel", Label(t, "BoxCoins"), "_openSound", _data.Sounds["BoxOpen"]);
		}

		private GameHudUIController BuildHud(RunnerController runner)
		{
			GameHudUIController hud = Screen<GameHudUIController>("HUD");
			Transform t = hud.transform;
			// Six digit labels, each starting at "0", are combined by SplitDigitUILabel to show
			// the score.
			var digits = new UILabel[6];
			GameObject score = Build.Go("Score", t);
			for (int i = 0; i < digits.Length; i++)
				digits[i] = Build.Label(score.transform, "Digit" + i, "0");
			// Three timer boxes, each with a progress slider, a background and an icon anchor.
			var boxes = new PowerUpTimerBox[3];
			for (int i = 0; i < boxes.Length; i++)
			{
				GameObject box = Build.Go("PowerUpTimer" + i, t);
				boxes[i] = Build.Add<PowerUpTimerBox>(box, "_progressBar", Build.Add<UISlider>("Progress", box.transform),
					"_background", Build.Add<UISlicedSprite>("Background", box.transform), "_iconAnchor", Build.Go("Icon", box.transform).transform);
			}
			GameObject mission = Label(t, "MissionMessage").gameObject;
			mission.SetActive(false);
			GameObject countDown = Label(t, "CountDown").gameObject;
			countDown.SetActive(false);
			GameObject flash = Build.Go("Flash", t);
			flash.SetActive(false);
			// The pause button and the HUD's key component both send TogglePause.
			Button(t, "PauseButton", runner, "TogglePause");
			Build.Add<UIKeyButtonMessage>(hud.gameObject, "target", runner.gameObject, "functionName", "TogglePause");
			return Build.Set(hud, "_scoreDigits", Build.Add<SplitDigitUILabel>(score, "_digits", digits), "_coinsLabel", Label(t, "Coins"), "_lifesLabel", Label(t, "Lifes"),
				"_multiplierLabel", Label(t, "Multiplier"), "_missionLabel", mission.GetComponent<UILabel>(), "_countDownLabel", countDown.GetComponent<UILabel>(),
				"_screenFlash", flash, "_nextFriend", Frame(t, "NextFriend"), "_timerBoxes", boxes,
				"_powerUpButtonOne", HudButton(t, "PowerUpButtonOne", runner, "PowerUpButtonOnePressed"),
				"_powerUpButtonTwo", HudButton(t, "PowerUpButtonTwo", runner, "PowerUpButtonTwoPressed"),
				"_powerUpButtonFixed", HudButton(t, "PowerUpButtonFixed", runner, "PowerUpButtonFixedPressed"));
		}

		private static PowerUpHudButton HudButton(Transform parent, string name, RunnerController runner, string function)
		{
			// Power-up buttons start hidden; each has a count label and an icon anchor.
			GameObject button = Button(parent, name, runner, function).gameObject;
			button.SetActive(false);
			return Build.Add<PowerUpHudButton>(button, "_countLabel", Label(button.transform, "Count"), "_iconAnchor", Build.Go("IconAnchor", button.transform).transform);
		}

		private static ProfileImageFrame Frame(Transform parent, string name)
		{
			ProfileImageFrame frame = Build.Add<ProfileImageFrame>(name, parent);
			Transform t = frame.transform;
			// The child labels are named after the frame, so "NextFriend" gives "NextFriendScore",
			// "NextFriendName" and "NextFriendRank".
			Build.Set(frame, "_profileTexture", Build.Add<UITexture>("Picture", t), "_highScoreLabel", Label(t, name + "Score"), "_userName", Label(t, name + "Name"),
				"_userRank", Label(t, name + "Rank"), "_background", Build.Sprite(t, "FrameBackground"));
			frame.gameObject.SetActive(false);
			return frame;
		}

		private LeaderboardUIController BuildLeaderboard(string name, Transform parent)
		{
			LeaderboardUIController board = Build.Add<LeaderboardUIController>(name, parent);
			// Five rows named name + "Row1" to "Row5", such as "LeaderboardRow1"; the board starts
			// inactive.
			var frames = new ProfileImageFrame[5];
			for (int i = 0; i < frames.Length; i++)
				frames[i] = Frame(board.transform, name + "Row" + (i + 1));
			Build.Set(board, "_frames", frames);
			board.gameObject.SetActive(false);
			return board;
		}

		private StoreListItem ListItem(string name, bool preview)
		{
			GameObject item = Build.Go(name, _prefabs);
			Transform t = item.transform;
			Transform previewAnchor = Build.Go("PreviewAnchor", t).transform;
			Build.Add<BoxCollider>(item, "size", new Vector3(1f, 0.2f, 1f));
			GameObject count = Label(t, "InventoryCount").gameObject;
			GameObject bar = Build.Go("UpgradeBar", t);
			// One level sprite per upgrade level, counted by PlayerProfile.MaxPowerUpUpgradeLevel,
			// drives the ObjectProgressBar.
			var levels = new GameObject[PlayerProfile.MaxPowerUpUpgradeLevel];
			for (int i = 0; i < levels.Length; i++)
				levels[i] = Build.Sprite(bar.transform, "Level" + (i + 1)).gameObject;
			StoreListItem listItem = item.AddComponent<StoreListItem>();
			// Only the preview template gives its preview anchor a collider that sends
			// ShowDescription to the item; characters is the one category with previews.
			if (preview)
				Build.Add<UIButtonMessage>(Build.Add<BoxCollider>(previewAnchor.gameObject).gameObject, "target", item, "functionName", "ShowDescription");
			// The soft-currency, in-app and free buttons all send ItemClick; only the equip button
			// sends ItemEquipClick.
			return Build.Set(listItem, "_iconAnchor", Build.Go("IconAnchor", t).transform, "_previewAnchor", previewAnchor,
				"_itemTitle", Label(t, "ItemTitle"), "_itemDescription", Label(t, "ItemDescription"),
				"_itemInventoryCount", Build.Add<UILabelLocalize>(count, "_key", "storeItemInventoryCount"), "_price", Label(t, "Price"), "_friends", Label(t, "FriendsNeeded"),
				"_softCurrencyBuyButton", Button(t, "BuyButton", listItem, "ItemClick"), "_iapBuyButton", Button(t, "IapBuyButton", listItem, "ItemClick"),
				"_equipButton", Button(t, "EquipButton", listItem, "ItemEquipClick"), "_freeButton", Button(t, "FreeButton", listItem, "ItemClick"),
				"_upgradeBar", Build.Add<ObjectProgressBar>(bar, "_countObjects", levels), "_upgradeComplete", Build.Sprite(t, "UpgradeComplete"),
				"_infoButton", Button(t, "InfoButton", listItem, "ShowDescription").gameObject, "_friendsNeededTextId", "storeFriendsNeeded");
		}

		private StoreUIController BuildStore(RunnerController runner)
		{
			StoreUIController store = Screen<StoreUIController>("StoreUI");
			Transform t = store.transform;
			GameObject panel = Build.Go("StorePanel", t);
			Build.Add<UIPanel>(panel);
			// The store list scrolls through the draggable panel, with a vertical scroll bar.
			UIDraggablePanel drag = Build.Add<UIDraggablePanel>(panel, "verticalScrollBar", Build.Add<UIScrollBar>("ScrollBar", t));
			GameObject category = Build.Go("StoreListCategory", _prefabs);
			Build.Add<BoxCollider>(category, "size", new Vector3(1f, 0.1f, 1f));
			Build.Add<StoreListCategory>(category, "_name", Label(category.transform, "CategoryName"));
			GameObject vertical = Build.Go("VerticalStoreList", _prefabs);
			Build.Add<BoxCollider>(vertical, "size", new Vector3(1f, 0.3f, 1f));
			Build.Add<UIDragPanelContents>(vertical);
			Build.Add<VerticalStoreList>(vertical, "_leftArrow", Build.Sprite(vertical.transform, "LeftArrow"), "_rightArrow", Build.Sprite(vertical.transform, "RightArrow"));
			// The preview screen is parented to _root, not the store, and starts hidden.
			StoreItemPreviewUIController preview = Build.Add<StoreItemPreviewUIController>("StoreItemPreview", _root);
			Build.Set(preview, "_titleLabel", Label(preview.transform, "PreviewTitle"), "_itemPreviewAnchor", Build.Go("PreviewModel", preview.transform).transform);
			Button(preview.transform, "PreviewCloseButton", preview, "Close");
			preview.gameObject.SetActive(false);
			GameObject runAgain = Build.Go("RunAgainGroup", t);
			Button(runAgain.transform, "StoreRunAgainButton", runner, "Restart");
			GameObject back = Build.Go("BackGroup", t);
			Button(back.transform, "StoreBackButton", runner, "HideStore");
			// Two list-item templates are passed in: the preview variant and the plain one. The
			// popup, wait and mystery box controllers must already exist at this point.
			return Build.Set(store, "_dragPanel", drag, "_listAnchor", Build.Go("StoreList", panel.transform).transform, "_verticalList", vertical,
				"_listItemPreviewList", ListItem("StorePreviewItem", true).gameObject, "_listItem", ListItem("StoreListItem", false).gameObject, "_listItemCategory", category,
				"_softCurrencyLabel", Label(t, "StoreCoins"), "_popupController", Popup, "_waiMessageController", Wait, "_misteryBoxUIController", MisteryBox,
				"storeNoEnoughCoinsMessageTextId", "storeNoEnoughCoinsMessage", "storeNoEnoughCoinsTitleTextId", "storeNoEnoughCoinsTitle",
				"storePurchaseFailTitleTextId", "storePurchaseFailTitle", "storePurchaseFailMessageTextId", "storePurchaseFailMessage",
				"storePurchaseSucessTitleTextId", "storePurchaseSucessTitle", "storePurchaseSucessMessageTextId", "storePurchaseSucessMessage",
				"storeItemDescriptionTitleTextId", "storeItemDescriptionTitle", "_purchaseSucess", _data.Sounds["Purchase"],
				"_storeItemPreviewUIController", preview, "_currencyOfferPacks", _data.CoinPacks, "_runAgainGroup", runAgain, "_backGroup", back);
		}
	}
}
