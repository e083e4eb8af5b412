/*
 * Builds the persistent objects of the Main scene from a GameData: an App root carrying a
 * full-screen overlay and the RunnerApp, then separate sound, social, store and analytics
 * managers. The overlay's texture starts clear and disabled. The ScreenOverlay is built before
 * RunnerApp because RunnerApp receives it under the name _screenOverlay.
 */
using UnityEngine;

/// <summary>
/// The Main scene: the persistent managers. RunnerApp then loads the Game scene.
/// </summary>
public static class MainScene
{
	public static void Load(GameData data)
	{
		Transform root = Build.Go("App").transform;
		Transform overlayObject = Build.Go("ScreenOverlay", root, 10000f, 10000f, 0f).transform;
		// Layer 5 is Unity's built-in UI layer.
		overlayObject.gameObject.layer = 5;
		UITexture overlay = Build.Add<UITexture>(overlayObject.gameObject, "color", Color.clear, "_enabled", false);
		ScreenOverlay screenOverlay = Build.Add<ScreenOverlay>(overlayObject.gameObject, "_overlay", overlay);
		Build.Add<RunnerApp>(root.gameObject, "_screenOverlay", screenOverlay, "_missionSets", data.MissionSets, "_characters", data.Characters);

		Build.Add<SoundManager>("SoundManager", null, "_backgroundMusicList", data.Music);
		Build.Add<RunnerSocialManager>("RunnerSocialManager", null, "_defaultProfileImage", new Texture2D(32, 32));
		Build.Add<StoreManager>("StoreManager", null, "_storeData", data.Store);
		Build.Add<NinjaAnalyticsManager>("NinjaAnalyticsManager", null);
		// Of the objects built here, this call alone keeps its object across scene loads;
		// RunnerApp does the same for the App root in its own Awake.
		Object.DontDestroyOnLoad(Build.Add<FacebookBehaviourHelper>("FacebookBehaviourHelper", null).gameObject);
	}
}
