/*
 * Eases VehicleCamera.yawAngle back to zero over the given seconds, one step per frame, in a
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class VehicleCameraSetup : MonoBehaviour
{
	// turn the camera back behind the car
	public void StartCorrection(float seconds)
	{
		// A new call cancels any running correction.
		StopAllCoroutines();
		StartCoroutine(correction(seconds));
	}

	IEnumerator correction(float seconds)
	{
		VehicleCamera cam = FindObjectOfType<VehicleCamera>();
		if (!cam)
		{
			yield break;
		}

		float from = cam.yawAngle, timer = 0f;
		while (timer < seconds)
		{
			timer += Time.deltaTime;
			// From 90 over 2 s, the yaw is 45 at 1 s.
			cam.yawAngle = Mathf.Lerp(from, 0f, timer / seconds);
			yield return null;
		}
		cam.yawAngle = 0f;
	}
}
