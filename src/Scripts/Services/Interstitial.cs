/// <summary>
/// Full-screen ads by location, cached before they are shown.
/// </summary>
public static class Interstitial
{
	public static bool HasCachedInterstitial(string location)
	{
		return AdNetwork.HasCachedInterstitial(location);
	}

	public static void CacheInterstitial(string location)
	{
		AdNetwork.CacheInterstitial(location);
	}

	public static void ShowInterstitial(string location)
	{
		AdNetwork.ShowInterstitial(location);
	}
}
