/*
 * Drives a towed trailer from the tow vehicle's VehicleCOM. Mount and unmount are detected by
 * comparing mounted with mountInit; each edge fires its link or unlink sound and sets the brake
 * once. While mounted, the trailer mirrors the tow vehicle's brake and lights, reports hitch
 * pressure to the UI, and scales its audio with speed. When com.TowHitchOk is true, it detaches
 * the trailer and flags it lost two seconds later. Every frame a ground ray places a blob shadow,
 * and collisions alert NPCs or obstacles and play a contact sound.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(VPVehicleController))]
public class TrailerControl : MonoBehaviour
{
	/// <summary>
	/// This offset is used here only to draw the hitch gizmo.
	/// </summary>
	public float JointOffset;
	
	[Header("Lights")]
	public MeshRenderer BrakeLight;
	public wsFlareCar[] BrakeGlow;
	[Space(6)]
	public MeshRenderer BlinkerLeft;
	public wsFlareCar[] BlinkerLeftGlow;
	[Space(6)]
	public MeshRenderer BlinkerRight;
	public wsFlareCar[] BlinkerRightGlow;
	[Space(6)]
	public MeshRenderer Reverse;
	public wsFlareCar[] ReverseGlow;
	[Space(6)]
	public ShadowData Shadow;
	
	
	[Header("Audio")]
	public SoundEffectNode SfxRolling;
	public SoundEffectNode SfxBrake;
	public AudioSource SfxLink;
	public AudioSource SfxUnlink;
	public AudioSource SfxContact;
	
	[System.Serializable]
	public class ShadowData
	{
		public MeshRenderer ShadowMesh;
		[HideInInspector] public RaycastHit rHit;
		public Transform source;
		public float Depth = 0.05f;
		[HideInInspector] public bool enabled, state;
	}
	
	[System.Serializable]
	public class SoundEffectNode
	{
		public AudioSource Source;
		public AnimationCurve Volume;
		public AnimationCurve Pitch;
		/// <summary>
		/// Speed in km/h divided by this factor is the curve input, so 30 km/h gives 0.5.
		/// </summary>
		public float VolumeCurveFac = 60;
		public float PitchCurveFac = 10;
	}

	public bool mounted;
	bool mountInit;
	
	VPVehicleController engine;
	VehicleCOM com;
	GamePlayControl gpc;
	
	void Start ()
	{
		com = FindObjectOfType<VehicleCOM>();
		engine = GetComponent<VPVehicleController>();
		
		// The trailer starts unlit with its brake fully applied.
		SetLights(false, false, false, false);
		SetBrake(1);	
	}
	
	void Update()
	{
		if(mounted)
		{
			if(!mountInit)
			{
				mountInit = true;
				SoundMute(false);
				SetBrake(0);
				PlaySingleSfx(1);
			}
			
			if(gpc == null)
			{
				gpc = FindObjectOfType<GamePlayControl>();
			} else {
				// The UI shows the rounded value of (1 - pressure) × 100, so a pressure of 0.25
				// displays 75.
				gpc.InfoUi.refreshHitch(Mathf.RoundToInt((1 - com.TowHitchPressure) * 100));	
			}
			
			if(com.TowHitchOk)
			{
				com.SetTrailer(false);
				SoundMute(true);
				StartCoroutine(lostDelayed());
			}
			
			if(com.vInput) SetBrake(com.vInput.Brake);
			if(com.vLights) 
				SetLights(
					com.vLights.BrakeLight.stateCurrent,
					com.vLights.Blinker.Left.stateCurrent,
					com.vLights.Blinker.Right.stateCurrent,
					com.vLights.ReverseLight.stateCurrent
				);
			
			doSoundFx();
		}
		
		// This is the unmount edge: the trailer returns to its parked state and plays the unlink
		// sound.
		if(mountInit && !mounted)
		{
			mountInit = false;
			SetLights(false, false, false, false);
			SetBrake(1);
			PlaySingleSfx(2);
		}
		doShadow();
	}
	
	
	void SetBrake(float value)
	{
		// A brake value from 0 to 1 is scaled to an integer channel value; 0.35 becomes 3500.
		engine.data.Set( Channel.Input, InputData.Brake, (int)(value * 10000));
	}
	
	void SetLights(bool brake, bool blinkerL, bool blinkerR, bool reverse)
	{
		// A group changes only when its state differs, and a missing renderer skips its whole
		// group, glows included.
		if(BrakeLight && BrakeLight.enabled != brake)
		{
			BrakeLight.enabled = brake;
			foreach (var item in BrakeGlow)
				item.doEnable = brake;
		}
		if(BlinkerLeft && BlinkerLeft.enabled != blinkerL) 
		{
			BlinkerLeft.enabled = blinkerL;
			foreach (var item in BlinkerLeftGlow)
				item.doEnable = blinkerL;
		}
		if(BlinkerRight && BlinkerRight.enabled != blinkerR)
		{
			BlinkerRight.enabled = blinkerR;
			foreach (var item in BlinkerRightGlow)
				item.doEnable = blinkerR;
		}
		if(Reverse && Reverse.enabled != reverse)
		{
			Reverse.enabled = reverse;
			foreach (var item in ReverseGlow)
				item.doEnable = reverse;
		}
	}
	
	
	void doShadow()
	{
		// The ray starts 0.4 above the pivot and reaches 20 down; on a miss the shadow keeps its
		// last pose.
		if(Physics.Raycast(transform.position + Vector3.up * 0.4f, Vector3.down, out Shadow.rHit, 20f))
		{
			var pos = Shadow.source.position;
			// The height is ground plus Depth, clamped to -0.085..2, so ground 0.5 gives 0.55;
			// only the source's yaw is copied.
			var newPos = new Vector3(pos.x, Mathf.Clamp(Shadow.rHit.point.y + Shadow.Depth, -0.085f, 2), pos.z);
			
			Shadow.ShadowMesh.transform.position = newPos; 
			Shadow.ShadowMesh.transform.eulerAngles = new Vector3(0, Shadow.source.eulerAngles.y, 0); 
			
			Shadow.ShadowMesh.renderer.enabled = Shadow.source.position.y < 2;
		}
	}
	
	void doSoundFx()
	{
		SfxRolling.Source.volume = SfxRolling.Volume.Evaluate(com.Data.VeloKmh / SfxRolling.VolumeCurveFac);
		SfxRolling.Source.pitch = SfxRolling.Pitch.Evaluate(com.Data.VeloKmh / SfxRolling.PitchCurveFac);
		
		// The volume is copied from the tow vehicle's brake sound, while the pitch comes from this
		// trailer's own curve.
		SfxBrake.Source.volume = com.vSound.Brake.source.volume;
		SfxBrake.Source.pitch = SfxBrake.Pitch.Evaluate(com.Data.VeloKmh / SfxBrake.PitchCurveFac);
	}
	
	void OnCollisionEnter(Collision collInfo)
	{
		
		// Only the first contact is examined, and contacts on this trailer's WheelTag colliders
		// are ignored. The struck collider's parent must carry the matching script.
		if(collInfo.contacts.Length > 0 && collInfo.contacts[0].thisCollider.tag != "WheelTag")
		{
			if(collInfo.contacts[0].otherCollider.tag == "NpcStatic") 
			{
				NpcStatic nsScript = collInfo.contacts[0].otherCollider.transform.parent.GetComponent<NpcStatic>();
				nsScript.DoAlarmNow();
			} if(collInfo.contacts[0].otherCollider.tag == "Obstacle") 
			{
				ObstacleControl osScript = collInfo.contacts[0].otherCollider.transform.parent.GetComponent<ObstacleControl>();
				osScript.beHitted();
			}
			
			// Speed 5 gives 0.5; a head-on hit multiplies that by 1, while a glancing hit with dot
			// 0 multiplies it by 0.3, giving 0.15.
			float collFac = Mathf.Clamp01(collInfo.relativeVelocity.magnitude * 0.1f);
			collFac *= Mathf.Clamp01(0.3f + Mathf.Abs(Vector3.Dot(collInfo.relativeVelocity.normalized, collInfo.contacts[0].normal)));
			
			// A new contact sound is skipped while the previous one is still playing.
			if(!SfxContact.isPlaying)
			{
				SfxContact.volume = Mathf.Clamp01(collFac);
				SfxContact.Play();
			}
		}
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.DrawSphere(transform.position + Vector3.up * 0.45f + Vector3.forward * JointOffset, 0.05f);
	}
	
	void PlaySingleSfx(int id)
	{
		// An id of 0 plays the contact sound, 1 the link sound and 2 the unlink sound; each is
		// skipped if unassigned or already playing.
		if(id == 0 && SfxContact && !SfxContact.isPlaying) SfxContact.Play();
		else if(id == 1 && SfxLink && !SfxLink.isPlaying) SfxLink.Play();
		else if(id == 2 && SfxUnlink && !SfxUnlink.isPlaying) SfxUnlink.Play();
	}
	
	void SoundMute(bool state)
	{
		SfxUnlink.mute = SfxLink.mute = SfxBrake.Source.mute = SfxRolling.Source.mute = state;
		// The contact sound stays audible in both states.
		SfxContact.mute = false;
		
		if(!state) 
		{
			SfxRolling.Source.Play();
			SfxBrake.Source.Play();
		} else {
			SfxRolling.Source.Stop();
			SfxBrake.Source.Stop();
		}
	}
	
	IEnumerator lostDelayed()
	{
		print("[TrailerControl]: Trailer lost..");
		// The wait is 2 seconds, and then GamePlayControl is looked up again before it is flagged.
		yield return new WaitForSeconds(2);
		if(FindObjectOfType<GamePlayControl>()) FindObjectOfType<GamePlayControl>().TrailerLost = true;
		
	}
}
