// Stand-in for the two ad plug-ins (the Google Mobile Ads client interface and Easy Google Mobile
// Ads): no ad network here. An interstitial that was prepared is "shown" by printing it once.
using System;

namespace GoogleMobileAds.Common
{
    public interface IMobileAdsClient
    {
        void Initialize(string appId);
    }
}

public static class EasyGoogleMobileAds
{
    internal static InterstitialManager manager = new InterstitialManager();
    public static InterstitialManager GetInterstitialManager() => manager;

    public class InterstitialManager
    {
        string prepared;
        public int shown { get; private set; }

        public void PrepareInterstitial(string adUnitId) => prepared = adUnitId;

        public void ShowInterstitial()
        {
            if (prepared == null) return;
            shown++;
            Console.WriteLine($"[ad] interstitial {prepared} shown");
            prepared = null;
        }
    }
}
