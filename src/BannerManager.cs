/*
 * Static JNI wrapper around a native banner plugin. Prepare turns the size into the name of a
 * static AdSize field, turns the placement into a signed Android gravity int, and packs the color
 * into an RGB int. It wraps the listener in a proxy that the plugin calls back. That proxy keeps
 * IsReady current and forwards events to the listener. The show, hide, pause, resume, load and
 * free calls each create a class handle and call one static method. Callers run Prepare before
 * LoadAd and ShowBanner, as BannerAd does.
 */
using UnityEngine;

public static class BannerManager
{
	public enum BannerSize
	{
		_320X50dp,
		_310X100dp,
		_320X250dp,
		_468X60dp,
		_728X90dp,
		FullWidth90dpMaxHeight
	}
	/// <summary>
	/// Cast from BannerSize by position. For example, _320X50dp (0) becomes BANNER and
	/// FullWidth90dpMaxHeight (5) becomes SMART_BANNER. Reordering either enum changes the mapping.
	/// The names must match static fields of the Android AdSize class.
	/// </summary>
	private enum BannerName
	{
	    BANNER,
	    LARGE_BANNER,
	    MEDIUM_RECTANGLE,
	    FULL_BANNER,
	    LEADERBOARD,
	    SMART_BANNER
	}
	/// <summary>
	/// Values mirror the constants of Android's Gravity class. Placements combine them with a
	/// bitwise OR.
	/// </summary>
	private enum Gravity
	{
	    None = 0x00,
	    Top = 0x30, //48,
	    Bottom = 0x50, //80,
	    Left = 0x03, //3,
	    Right = 0x05, //5,
	    CenterVertical = 0x10, //16,
	    FillVertical = 0x70, //112,
	    CenterHorizontal = 0x01, //1,
	    FillHorizontal = 0x07, //7,
	    Center = 0x11, //17,
	    Fill = 0x77, //119,
	    ClipHorizontal = 0x08, //8,
	    MaskHorizontal = 0x07, //7,
	    MaskVertical = 0x70, //112,
	    MaskHorizontalRelative = 0x800007, //8388615,
	    DisplayClipHorizontal = 0x01000000, //16777216,
	    DisplayClipVertical = 0x10000000, //268435456

		/// <summary>
		/// Adds the layout-direction flag, so Start is 0x800003 and End is 0x800005.
		/// </summary>
		Start = (Left | Gravity.FlagRelative),
		End = (Right | Gravity.FlagRelative),

	    FlagAxisSpecified = 0x0001, //1
	    FlagAxisPullBefore = 0x0002, //2
	    FlagAxisPullAfter = 0x0004, //4
	    FlagAxisClip = 0x0008, //8
	    FlagRelative = 0x800000, //8388608
	    FlagAxisXShift = 0x00000000, //0
	    FlagAxisYShift = 0x00000004 //4
	}
	/// <summary>
	/// The absolute value is the gravity passed to the plugin, and the sign selects separate layout
	/// (negative) or overlay (positive). For example, OverlayOnBottomLeft is 0x50|0x03 = 83 and
	/// SeparateFromGameAtBottomLeft is -83.
	/// </summary>
	public enum BannerPlacement
	{
		SeparateFromGameAtBottomCenter = -(int)(Gravity.Bottom | Gravity.CenterHorizontal),
		SeparateFromGameAtBottomLeft =   -(int)(Gravity.Bottom | Gravity.Left),
		SeparateFromGameAtBottomRight =  -(int)(Gravity.Bottom | Gravity.Right),

		OverlayOnBottomCenter =          (int)(Gravity.CenterHorizontal | Gravity.Bottom),
		OverlayOnBottomLeft =            (int)(Gravity.Left             | Gravity.Bottom),
		OverlayOnBottomRight =           (int)(Gravity.Right            | Gravity.Bottom),

		OverlayOnTopCenter =             (int)(Gravity.CenterHorizontal | Gravity.Top),
		OverlayOnTopLeft =               (int)(Gravity.Left             | Gravity.Top),
		OverlayOnTopRight =              (int)(Gravity.Right            | Gravity.Top)
	}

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

	public static bool IsBannerShowing()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		// Asks the plugin on every call; nothing is cached on the C# side.
		return jc.CallStatic<bool>("isBannerShowing");
	}

	public static void Prepare(string bannerAdUnitId, BannerSize size, BannerPlacement placement, Color backgroundColor, IBannerAdListener listener)
	{
		AndroidJavaClass adSizeClass = new AndroidJavaClass("com.google.android.gms.ads.AdSize");
		AndroidJavaObject sizeParam = adSizeClass.GetStatic<AndroidJavaObject>(((BannerName)size).ToString());
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
		// Packs the color into 0xRRGGBB and drops alpha. For example, r=1, g=0.5, b=0 gives
		// 255<<16 | 127<<8 | 0 = 0xFF7F00, because 0.5*255 = 127.5 truncates to 127.
		int color = ((int)(backgroundColor.r * 255f) << 16) | ((int)(backgroundColor.g * 255f) << 8) | ((int)(backgroundColor.b * 255f));
		AndroidJavaClass plugInClass = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		plugInClass.CallStatic("prepare", bannerAdUnitId, sizeParam, (int)placement, color, new BannerAdListenerProxy(listener), unityActivity);
	}

	public static void ShowBanner()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		jc.CallStatic("showBanner");
	}

	public static void HideBanner()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		jc.CallStatic("hideBanner");
	}

	public static void PauseAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		jc.CallStatic("pauseAds");
	}

	public static void ResumeAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		jc.CallStatic("resumeAds");
	}

	public static void LoadAd()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		jc.CallStatic("loadAd");
	}

	public static void Free()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.BannerManager");
		jc.CallStatic("free");
		// Cleared here because after free no load callback will set it again.
		isReady = false;
	}

	public interface IBannerAdListener
	{
	    void OnAdRequestFailed(AdRequestErrorCode errorCode);
	    void OnAdSwitched();
	    void OnAdShowingOverlay();
	    void OnAdClickedLeavingApp();
	    void OnAdClosedReturningToApp();
	}
	/// <summary>
	/// AndroidJavaProxy dispatches by method name, so the lower-case method names must match the
	/// plugin's listener interface. The host may be null; the flags are still updated.
	/// </summary>
	private class BannerAdListenerProxy : AndroidJavaProxy {
	    protected readonly IBannerAdListener host;

	    public BannerAdListenerProxy(IBannerAdListener host) : base("com.belrevik.googleplayservices.IAdListener")
	    {
	        this.host = host;
	    }

	    public void onAdFailedToLoad(int errorCode)
	    {
	    	BannerManager.isReady = false;
	        // The int maps to the enum by value, so 3 becomes NoFill. The enum order must match
	        // the codes the plugin sends.
	        if(host != null) host.OnAdRequestFailed((AdRequestErrorCode)errorCode);
	    }

	    public void onAdLoaded()
	    {
	    	// IsReady goes true on each successful load and false on a failed one. Open, leave and
	    	// close events leave it unchanged.
	    	BannerManager.isReady = true;
	        if(host != null) host.OnAdSwitched();
	    }

	    public void onAdOpened()
	    {
	        if(host != null) host.OnAdShowingOverlay();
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
