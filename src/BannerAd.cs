/*
 * Keeps one banner-ad component per scene, sets up the native banner through BannerManager, and
 * receives its events. Awake removes duplicates and calls ReInit, which prepares, loads and shows
 * the banner. Update rebuilds a full-width banner when the orientation changes, then runs any
 * queued actions. Listener callbacks that need Unity APIs add an action to that locked queue, so
 * the work runs inside Update and not in the native callback.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BannerAd : MonoBehaviour, BannerManager.IBannerAdListener {
	public string MyAdUnit;
	public BannerManager.BannerSize Size = BannerManager.BannerSize.FullWidth90dpMaxHeight;
	public BannerManager.BannerPlacement Placement = BannerManager.BannerPlacement.OverlayOnBottomCenter;
	public Color BackgroundColor = new Color(0, 0, 0);
	[HideInInspector]
	public string Identity = Guid.NewGuid().ToString();

	public bool DoNotDestroy = true;

	protected ScreenOrientation lastOrientation;
	/// <summary>
	/// Update reads this flag without the lock as a quick check. It is only set or cleared while
	/// the marshalledEvents lock is held.
	/// </summary>
	protected bool hasMarshalledEventsWaiting;
	protected List<Action> marshalledEvents = new List<Action>();

	// Runs only once at the beginning
	void Awake() {
		if(FindObjectsOfType<BannerAd>().Any(o => o != this)) { // if another BannerAd is already attached to a gameobject in this scene
			enabled = false; // so its enable hooks leave the shared banner alone
			GameObject.Destroy(gameObject); // destroy self
		} else { // if this is the only banner
			if(DoNotDestroy)
				GameObject.DontDestroyOnLoad(gameObject);
			ReInit();
		}
	}

	// Runs per frame
	void Update() {
		// Only the full-width size depends on screen width, so it is the only size that gets
		// rebuilt. ReInit stores the new orientation, so each change triggers one rebuild.
		if(IsDynamicSize && (lastOrientation != Screen.orientation)) {
			Debug.Log("Screen orientation changed, reinitializing dynamic banner..");
			ReInit();
		}

		if(hasMarshalledEventsWaiting) {
			Action[] rArr;
			// Grab processing data
			lock(marshalledEvents) {
                rArr = marshalledEvents.ToArray();
                marshalledEvents.Clear();
                hasMarshalledEventsWaiting = false;
			}
			// Process the stored actions
			foreach(Action pHandler in rArr) try {
                pHandler();
            } catch (Exception aExc) {
				Debug.LogException(aExc, this);
			}
		}
	}

	void OnEnable() {
		// Awake runs before OnEnable, so on the first enable Prepare has already been called when
		// this load and show reach the native side.
		BannerManager.LoadAd();
		BannerManager.ShowBanner();
	}

	void OnDisable() {
		BannerManager.HideBanner();
	}

	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus)
			BannerManager.PauseAds();
		else
			BannerManager.ResumeAds();
	}

	public bool IsDynamicSize {
		get{ return (Size == BannerManager.BannerSize.FullWidth90dpMaxHeight); }
	}

	public bool IsSeparate {
		// Separate placements are stored as negated gravity values, so a negative number marks
		// them, for example -81 for bottom center.
		get{ return ((int)Placement < 0); }
	}

	public void ReInit() {
		lastOrientation = Screen.orientation;
		// When gSys.Info.CpuAvgEfficiency is true, no banner is prepared and this object destroys
		// itself instead.
		if(!gSys.Info.CpuAvgEfficiency) {
			BannerManager.Prepare(MyAdUnit, Size, Placement, BackgroundColor, this);

			// Natively our prepare doesn't automatically show the banner when its ready, so we do it.
	        BannerManager.LoadAd();
		    BannerManager.ShowBanner();
		} else
			GameObject.Destroy(gameObject);
	}

	protected IEnumerator RetryLater_Coroutine(int seconds) {
        Debug.Log(string.Format("Retrying to load banner ad in {0} sec..", seconds));
        yield return new WaitForSeconds(seconds);
		// Skips the reload if the component was disabled during the wait.
		if(!enabled) yield break;

        Debug.Log("Retrying to load banner ad now.");
		BannerManager.LoadAd();
	}

	protected void MarshalEventToUnity(Action call) {
        lock(marshalledEvents) {
        	marshalledEvents.Add(call);
        	hasMarshalledEventsWaiting = true;
        }
    }

	// Banner ad events -----------------------------------------------------------------------------------------

	public virtual void OnAdRequestFailed(BannerManager.AdRequestErrorCode errorCode) {
		// StartCoroutine is run through the queue, so it happens in Update and not inside the
		// native callback. Each failed request schedules one more load attempt 60 seconds later.
		MarshalEventToUnity(() => {
			StartCoroutine(RetryLater_Coroutine(60));
	    });
	}

	public virtual void OnAdSwitched() {}

	public virtual void OnAdShowingOverlay() {}

	public virtual void OnAdClickedLeavingApp() {}

	public virtual void OnAdClosedReturningToApp() {}
}
