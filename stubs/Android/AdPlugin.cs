// Stand-in for the Java side of the ad plugin (com.belrevik.googleplayservices, Google Mobile Ads and the Unity
// player activity; not available here): a plain ad service. An ad loads when an ad unit was given and fails
// (code 1) when it is empty; the listener proxy hears about it as Java would call it.
using UnityEngine;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static readonly object currentActivity = new object();
	}
}

namespace com.google.android.gms.ads
{
	public class AdSize
	{
		public readonly string name;
		AdSize(string name) { this.name = name; }

		public static readonly AdSize BANNER = new AdSize("BANNER");
		public static readonly AdSize LARGE_BANNER = new AdSize("LARGE_BANNER");
		public static readonly AdSize MEDIUM_RECTANGLE = new AdSize("MEDIUM_RECTANGLE");
		public static readonly AdSize FULL_BANNER = new AdSize("FULL_BANNER");
		public static readonly AdSize LEADERBOARD = new AdSize("LEADERBOARD");
		public static readonly AdSize SMART_BANNER = new AdSize("SMART_BANNER");
	}
}

namespace com.belrevik.googleplayservices
{
	public static class BannerManager
	{
		public static string adUnit;
		public static com.google.android.gms.ads.AdSize size;
		public static int placement, color, prepareCount;
		public static AndroidJavaProxy listener;
		public static bool loaded, showing, paused;

		public static void prepare(string adUnitId, com.google.android.gms.ads.AdSize adSize, int gravity, int backgroundColor, AndroidJavaProxy adListener, object activity)
		{
			adUnit = adUnitId;
			size = adSize;
			placement = gravity;
			color = backgroundColor;
			listener = adListener;
			loaded = false;
			prepareCount++;
		}

		public static void loadAd()
		{
			if (listener == null)
				return;
			loaded = !string.IsNullOrEmpty(adUnit);
			if (loaded)
				listener.Invoke("onAdLoaded", new object[0]);
			else
				listener.Invoke("onAdFailedToLoad", new object[] { 1 });
		}

		public static void showBanner() { showing = true; }
		public static void hideBanner() { showing = false; }
		public static bool isBannerShowing() { return showing && loaded; }
		public static void pauseAds() { paused = true; }
		public static void resumeAds() { paused = false; }
		public static void free() { loaded = showing = false; listener = null; }
	}

	public static class InterstitialManager
	{
		public static string adUnit;
		public static AndroidJavaProxy listener;
		public static bool loaded;
		public static int loadCount, openCount;

		public static void prepare(string adUnitId, AndroidJavaProxy adListener, object activity)
		{
			adUnit = adUnitId;
			listener = adListener;
			loaded = false;
		}

		public static void loadAd()
		{
			loadCount++;
			loaded = !string.IsNullOrEmpty(adUnit);
			if (loaded)
				listener.Invoke("onAdLoaded", new object[0]);
			else
				listener.Invoke("onAdFailedToLoad", new object[] { 1 });
		}

		public static void openInterstitial()
		{
			if (!loaded)
				return;
			loaded = false;
			openCount++;
			listener.Invoke("onAdOpened", new object[0]);
			listener.Invoke("onAdClosed", new object[0]);
		}

		public static void free() { loaded = false; listener = null; }
	}

	public static class AppManager
	{
		public static bool prepared, immersive;

		public static void prepare(object activity) { prepared = true; }
		public static void setImmersiveMode(bool state) { immersive = state; }
		public static void free() { prepared = immersive = false; }
	}
}
