/*
 * Shows the banner through AdNetwork until a count is reached, then ignores further calls. The
 * count and the app id come from PlayerPrefs when set and fall back to the inspector values.
 */
using UnityEngine;

/// <summary>
/// The banner ad, with the AdMob settings that the remote config sets.
/// </summary>
public class AdController : MonoBehaviour
{
	public static readonly string IAdTimeOutSecondsSaveKey = "IAdTimeOutSeconds";
	public static readonly string AdMobAppIdSaveKey = "AdMobAppId";
	public static readonly string AdMobBannerCountSaveKey = "AdMobBannerCount";

	[SerializeField] private string _adMobAppId = "admob-app-id";
	[SerializeField] private int _bannerCount = 10;

	private int _bannersShown;

	public void ShowBanner()
	{
		// With no stored count and the default of 10, the eleventh call returns without showing
		// anything. _bannersShown is not saved, so the count starts over with each new instance of
		// this component.
		if (_bannersShown >= PlayerPrefs.GetInt(AdMobBannerCountSaveKey, _bannerCount))
			return;
		_bannersShown++;
		AdNetwork.ShowBanner(PlayerPrefs.GetString(AdMobAppIdSaveKey, _adMobAppId));
	}

	public void HideBanner()
	{
		AdNetwork.HideBanner();
	}
}
