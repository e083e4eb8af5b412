// Stand-in for the ad networks (AdMob banner, Chartboost-style interstitials): ads are not rebuilt.
// It keeps what is shown and cached, and logs each call.
using System.Collections.Generic;
using UnityEngine;

public static class AdNetwork
{
    static readonly HashSet<string> _cached = new HashSet<string>();
    public static bool BannerVisible { get; private set; }
    public static int InterstitialsShown { get; private set; }

    public static void ShowBanner(string appId)
    {
        BannerVisible = true;
        Debug.Log("Ads: banner shown (" + appId + ")");
    }

    public static void HideBanner()
    {
        if (BannerVisible) Debug.Log("Ads: banner hidden");
        BannerVisible = false;
    }

    public static void CacheInterstitial(string location) { _cached.Add(location); }
    public static bool HasCachedInterstitial(string location) { return _cached.Contains(location); }

    public static void ShowInterstitial(string location)
    {
        if (!_cached.Remove(location)) return;
        InterstitialsShown++;
        Debug.Log("Ads: interstitial shown at " + location);
    }
}
