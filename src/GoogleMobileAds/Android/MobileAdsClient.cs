/*
 * Android client for the ads SDK. A single instance, created eagerly and reached through Instance,
 * starts the Google Mobile Ads SDK by calling the Java MobileAds.initialize with the current Unity
 * activity and the given app id.
 */
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Android
{
    public class MobileAdsClient : IMobileAdsClient
    {
        private static MobileAdsClient instance = new MobileAdsClient();

        private MobileAdsClient()
        {
        }

        // Creates a singleton.
        public static MobileAdsClient Instance
        {
            get
            {
                return instance;
            }
        }

        // Initialize Google Mobile Ads SDK.
        public void Initialize(string appId)
        {
            // The Unity player's static currentActivity gives the Android activity that the SDK's
            // initialize call takes.
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass mobileAds = new AndroidJavaClass("com.google.android.gms.ads.MobileAds");
            mobileAds.CallStatic("initialize", activity, appId);
        }
    }
}
