/*
 * Forwards app-level calls to a native Android plugin through JNI. Prepare passes Unity's current
 * activity to the plugin, and SetImmersiveMode and Free call its static methods. ImmersiveMode
 * calls Prepare in Awake, which Unity runs before that component's OnEnable toggles immersive
 * mode.
 */
using UnityEngine;

public static class AppManager
{
	public static void Prepare()
	{
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass plugInClass = new AndroidJavaClass("com.belrevik.googleplayservices.AppManager");
		plugInClass.CallStatic("prepare", unityActivity);
	}

	public static void SetImmersiveMode(bool state)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.AppManager");
		jc.CallStatic("setImmersiveMode", state);
	}

	public static void Free()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.belrevik.googleplayservices.AppManager");
		jc.CallStatic("free");
	}
}
