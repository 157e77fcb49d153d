/*
 * Drives a single interstitial ad per scene and also draws a debug menu. ReInit prepares the
 * native interstitial with this object as listener and requests an ad. IsReady combines the
 * manager's loaded flag with a minimum delay since the last open. Update can open the ad
 * automatically and runs queued actions. Failure and close callbacks queue their follow-up work, a
 * delayed retry or the next load, so it runs in Update.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class InterstitialAd : MonoBehaviour, InterstitialManager.IInterstitialAdListener {
	public string MyInterstitialAdUnit;
	public int MinDelayBetweenInterstitials = 60;
	[HideInInspector]
	public string Identity = Guid.NewGuid().ToString();
	public bool DoNotDestroy = false;

	/// <summary>
	/// When true, Update opens the interstitial on any frame where IsReady holds.
	/// </summary>
	public bool OpenAutomaticallyWhenReady;

	protected bool hasMarshalledEventsWaiting;
	protected List<Action> marshalledEvents = new List<Action>();

	// Runs only once at the beginning
	void Awake() {
		if(FindObjectsOfType<InterstitialAd>().Any(o => o != this)) // if another InterstitialAd is already attached to a gameobject in this scene
			GameObject.Destroy(gameObject); // destroy self
		else { // if this is the only interstitial
			if(DoNotDestroy)
				GameObject.DontDestroyOnLoad(gameObject);
			ReInit();
		}
	}

	// Runs per frame
	void Update() {
		// OpenInterstitial sets LastOpened at once, so IsReady is false on the next frame and the
		// ad is not reopened every frame.
		if(IsReady && OpenAutomaticallyWhenReady)
			InterstitialManager.OpenInterstitial();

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
		if(OpenAutomaticallyWhenReady && IsReady)
			InterstitialManager.OpenInterstitial();
		InterstitialManager.LoadAd();
 	}

 	void OnGUI() {
 		// These buttons load scenes by build index 0, 1 and 2.
 		if(GUI.Button(new Rect(50, 100, 250, 40), "Open Overlay Banner Scene"))
 			Application.LoadLevel(0);

 		if(GUI.Button(new Rect(50, 150, 250, 40), "Open Separate Banner Scene"))
 			Application.LoadLevel(1);

 		if(GUI.Button(new Rect(50, 200, 250, 40), "Open Interstitial Scene"))
 			Application.LoadLevel(2);

 		// The show button is greyed out until IsReady. Its label shows the seconds left in the
 		// delay if an ad is loaded, and "Not yet loaded" otherwise.
 		GUI.enabled = IsReady;
 		// Example: with MinDelayBetweenInterstitials 60 and the last open 45.3 s ago, 60 - 45.3 =
 		// 14.7 floors to 14, so the label reads "Not ready (14sec)".
 		if(GUI.Button(new Rect(50, 250, 150, 40), GUI.enabled ? "Show Interstitial" : InterstitialManager.IsReady ? "Not ready (" + Mathf.FloorToInt(MinDelayBetweenInterstitials - (float)DateTime.Now.Subtract(InterstitialManager.LastOpened).TotalSeconds) + "sec)" : "Not yet loaded.."))
 			InterstitialManager.OpenInterstitial();
		// Restores the flag so later GUI controls are not drawn disabled.
		GUI.enabled = true;
 	}

	public virtual bool IsReady {
		// Uses a strict comparison, so with a 60-second delay the ad becomes available only after
		// more than 60 s. Before any open, LastOpened is default(DateTime), so the elapsed time is
		// huge and only the loaded flag matters.
		get{ return (InterstitialManager.IsReady && DateTime.Now.Subtract(InterstitialManager.LastOpened).TotalSeconds>MinDelayBetweenInterstitials); }
	}

	public void ReInit() {
		InterstitialManager.Prepare(MyInterstitialAdUnit, this);
        InterstitialManager.LoadAd();
	}

	protected internal void MarshalEventToUnity(Action call) {
        lock(marshalledEvents) {
        	marshalledEvents.Add(call);
        	hasMarshalledEventsWaiting = true;
        }
    }

	protected IEnumerator RetryLater_Coroutine(int seconds) {
        Debug.Log(string.Format("Retrying to load interstitial ad in {0} sec..", seconds));
        yield return new WaitForSeconds(seconds);
		if(!enabled) yield break;

        Debug.Log("Retrying to load interstitial ad now.");
		InterstitialManager.LoadAd();
	}

	// Interstitial ad events -----------------------------------------------------------------------------------

	public virtual void OnAdRequestFailed(InterstitialManager.AdRequestErrorCode errorCode) {
		MarshalEventToUnity(() => {
			// The retry runs through the queue, so StartCoroutine is called from Update; a failed
			// request is retried after 60 seconds.
			StartCoroutine(RetryLater_Coroutine(60));
	    });
	}

	public virtual void OnAdReadyToShow() {
		// Only logs when automatic opening waits on the delay; opening itself happens in Update.
		if(OpenAutomaticallyWhenReady && !IsReady)
        	Debug.Log(string.Format("Next interstitial timeout is {0} seconds..", Mathf.FloorToInt(MinDelayBetweenInterstitials - (float)DateTime.Now.Subtract(InterstitialManager.LastOpened).TotalSeconds)));
	}

	public virtual void OnAdShowingInterstitial() {}

	public virtual void OnAdClickedLeavingApp() {}

	public virtual void OnAdClosedReturningToApp() {
		// Requests the next interstitial after one closes, from Update, and only while the
		// component is enabled.
		MarshalEventToUnity(() => {
			if(enabled)
				InterstitialManager.LoadAd();
	    });
	}
}
