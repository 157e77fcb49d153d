/*
 * Sets up a parked car. Start gives each wheel model a random spin and brakes every wheel
 * collider. With at least four wheels, it also turns the first two to a random steer angle. On low
 * quality it removes the wheel objects and the rigidbody after two seconds. DoAlarmNow acts once:
 * if both alarm sources have clips, it loops the alarm for 6 s and then plays the closing clip.
 * The two sources are destroyed afterwards. During the alarm the hazard lights and brake light
 * alternate, and those light objects are destroyed when it ends.
 */
using UnityEngine;
using System.Collections;

public class NpcStatic : MonoBehaviour
{
	public NpcCarTypes Type;
	
	public NpcWheel[] myWheels;
	public MeshRenderer HazardBlinkerLeft, HazardBlinkerRight, BrakeLight;
	
	public AudioSource AlarmLoop, AlarmQuit;
	
	[HideInInspector]
	public bool down;
	
	private bool SoundAlarm;
	
	private void Start ()
	{
		foreach (NpcWheel wheel in myWheels)
		{
			wheel.Model.localRotation =
				Quaternion.AngleAxis (Random.Range (0f, 359f), Vector3.left);
			
			wheel.wCollider.brakeTorque = 350f;
		}
		
		// The integer overload of Random.Range excludes the maximum, so the angle is a whole
		// number from -23 to 22.
		if (myWheels.Length >= 4)
			myWheels[0].wCollider.steerAngle =
					myWheels[1].wCollider.steerAngle = Random.Range (-23, 23);
		
		if (gSys.Settings.Quality == QualityStage.Low)
		{
			StartCoroutine (convertToLow ());
		}
		
		SoundAlarm = AlarmLoop && AlarmLoop.clip && AlarmQuit && AlarmQuit.clip;
	}
	
	private IEnumerator convertToLow ()
	{
		yield return new WaitForSeconds (2f);
		
		foreach (NpcWheel wheel in myWheels)
		{
			// Each wheel model is reparented to this object before the wheel's game object is
			// destroyed.
			wheel.Model.transform.parent = transform;
			Destroy (wheel.gameObject);
		}
		
		myWheels = new NpcWheel[0];
		Destroy (rigidbody);
	}
	
	public void DoAlarmNow ()
	{
		// down is set even when there is no alarm sound, so every later call does nothing.
		if (!down)
		{
			if (SoundAlarm)
				StartCoroutine (playAlarmSound ());
		
			down = true;
		}
	}
	
	private IEnumerator playAlarmSound ()
	{
		if (HazardBlinkerLeft && HazardBlinkerRight && BrakeLight)
		{
			StartCoroutine (switchLights (.371f));
		}
		
		AlarmLoop.mute = false;
		AlarmLoop.loop = true;
		AlarmLoop.Play ();
		
		yield return new WaitForSeconds (6f);
		
		AlarmLoop.Stop ();
		
		AlarmQuit.loop = false;
		AlarmQuit.mute = false;
		AlarmQuit.Play ();
		
		while (AlarmQuit.isPlaying)
		{
			yield return new WaitForEndOfFrame ();
		}
		
		Destroy (AlarmLoop.gameObject);
		Destroy (AlarmQuit.gameObject);
		
		AlarmLoop = AlarmQuit = null;
		
		// Clearing SoundAlarm ends the switchLights loop, which then destroys the light objects.
		SoundAlarm = false;
	}
	
	private IEnumerator switchLights (float frq)
	{
		// Each phase lasts frq seconds, which is 0.371 as called, so one full on-off cycle takes
		// 0.742 s.
		while (SoundAlarm)
		{
			HazardBlinkerLeft.enabled =
				HazardBlinkerRight.enabled = true;
			
			BrakeLight.enabled = false;
			
			yield return new WaitForSeconds (frq);
			
			HazardBlinkerLeft.enabled =
				HazardBlinkerRight.enabled = false;
			
			BrakeLight.enabled = true;
			
			yield return new WaitForSeconds (frq);
		}
		
		Destroy (HazardBlinkerLeft.gameObject);
		Destroy (HazardBlinkerRight.gameObject);
		Destroy (BrakeLight.gameObject);
		
		HazardBlinkerLeft =
			HazardBlinkerRight =
				BrakeLight = null;
	}
}
