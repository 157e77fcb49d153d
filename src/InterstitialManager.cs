/*
 * Static JNI wrapper around a native interstitial plugin. Prepare registers a listener proxy with
 * the current activity. The proxy keeps IsReady current and forwards events to the listener.
 * OpenInterstitial records the time of each open request in LastOpened, which InterstitialAd uses
 * to space out opens.
 */
using System;

using UnityEngine;

public static class InterstitialManager
{
	public enum AdRequestErrorCode
	{
		InternalError,
		InvalidRequestOrAdUnitId,
		NetworkError,
		NoFill
	}

	private static bool isReady = false;
	public static bool IsReady
	{
		get{ return isReady; }
	}

	/// <summary>
	/// Stays default(DateTime) until the first OpenInterstitial call.
	/// </summary>
	static DateTime lastOpened;
	public static DateTime LastOpened
	{
		get { return lastOpened; }
	}

	public static void Prepare(string interstitialAdUnitId, IInterstitialAdListener listener)
	{
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass plugInClass = new AndroidJavaClass("com.belrevik.googleplayservices.InterstitialManager");
		plugInClass.CallStatic("prepare", interstitialAdUnitId, new InterstitialAdListenerProxy(listener), unityActivity);
	}

	public static void OpenInterstitial()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.InterstitialManager");
		jc.CallStatic("openInterstitial");
		// Recorded when the open is requested, whether or not the native side actually shows an
		// ad.
		lastOpened = DateTime.Now;
	}

	public static void LoadAd()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.InterstitialManager");
		jc.CallStatic("loadAd");
	}

	public static void Free()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.InterstitialManager");
		jc.CallStatic("free");
		// Cleared here because after free no load callback will set it again.
		isReady = false;
	}

	public interface IInterstitialAdListener
	{
	    void OnAdRequestFailed(AdRequestErrorCode errorCode);
	    void OnAdReadyToShow();
	    void OnAdShowingInterstitial();
	    void OnAdClickedLeavingApp();
	    void OnAdClosedReturningToApp();
	}
	/// <summary>
	/// Method names must match the plugin's listener interface, because AndroidJavaProxy dispatches
	/// by name. Callbacks still update IsReady when the host is null.
	/// </summary>
	private class InterstitialAdListenerProxy : AndroidJavaProxy {
	    protected readonly IInterstitialAdListener host;

	    public InterstitialAdListenerProxy(IInterstitialAdListener host) : base("com.belrevik.googleplayservices.IAdListener")
	    {
	        this.host = host;
	    }

	    public void onAdFailedToLoad(int errorCode)
	    {
	    	InterstitialManager.isReady = false;
	        // The int maps to the enum by value, so 3 becomes NoFill.
	        if(host != null) host.OnAdRequestFailed((AdRequestErrorCode)errorCode);
	    }

	    public void onAdLoaded()
	    {
	    	InterstitialManager.isReady = true;
	        if(host != null) host.OnAdReadyToShow();
	    }

	    public void onAdOpened()
	    {
	    	// An ad that has been shown cannot be shown again, so IsReady stays false until the
	    	// next onAdLoaded.
	    	InterstitialManager.isReady = false;
	        if(host != null) host.OnAdShowingInterstitial();
	    }

	    public void onAdLeftApplication()
	    {
	        if(host != null) host.OnAdClickedLeavingApp();
	    }

	    public void onAdClosed()
	    {
	        if(host != null) host.OnAdClosedReturningToApp();
	    }
	}
}
