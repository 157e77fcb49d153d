/*
 * Keeps one immersive-mode component per scene, prepares the native AppManager once, and switches
 * immersive mode on when enabled or resumed and off when disabled.
 */
using System.Linq;

using UnityEngine;

public class ImmersiveMode : MonoBehaviour
{
	public bool DoNotDestroy = true;

	void Awake()
	{
		if(FindObjectsOfType<ImmersiveMode>().Any(o => o != this)) {
			enabled = false;
			GameObject.Destroy(gameObject);
		} else {
			AppManager.Prepare();
			if(DoNotDestroy)
				GameObject.DontDestroyOnLoad(gameObject);
		}
	}

	void OnEnable() {
		AppManager.SetImmersiveMode(true);
	}

	void OnDisable() {
		AppManager.SetImmersiveMode(false);
	}

	void OnApplicationPause(bool pauseState)
	{
		// Only resuming turns immersive mode back on; pausing does nothing.
		if(!pauseState)
			AppManager.SetImmersiveMode(true);
	}
}
