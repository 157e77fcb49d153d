/*
 * Acts as the hub that links the vehicle physics controller's data bus to the vehicle's input,
 * sound, light, camera and exhaust components. Each Update copies bus readings into the shared
 * Data object, averages wheel slip and suspension, handles stalls, swaps wheel LOD and checks for
 * a stuck vehicle. Engine start and stop, the blinker timer, collision immunity and brake release
 * run as coroutines that set flags other scripts read. Start needs Awake to have found the
 * controller, the bus and a VehicleCamera in the scene.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(VPVehicleController))]
public class VehicleCOM : MonoBehaviour {
	/// <summary>
	/// Joint added by SetTrailer while a trailer is attached; SetTrailer destroys it when
	/// detaching.
	/// </summary>
	private CharacterJoint myJoint = null;
	private bool isMoto = false;
	private VehicleInfo.BlinkModes lastBlinkMode = VehicleInfo.BlinkModes.Off;
	public CarName Type;
	public float JointLift = 0;
	public float JointFwd = 0;
	public Renderer[] QualityAffectedParts;
	/// <summary>
	/// Seconds in a row during which at least one of the four wheels was off the ground;
	/// StuckFailCheck resets it.
	/// </summary>
	private float stuckTreshold = 0;

	[HideInInspector] public bool allowCamTurn = false;
	[HideInInspector] public bool allowDraw = false;
	[HideInInspector] public bool switchHeadlight = false;
	[HideInInspector] public bool isIgniting = false;
	/// <summary>
	/// True for a short window after a hit or trailer attach, so repeated chassis contacts don't
	/// retrigger damage.
	/// </summary>
	[HideInInspector] public bool immun = false;
	[HideInInspector] public bool damage = false;
	[HideInInspector] public bool Stucking = false;
	[HideInInspector] public bool StarterAudioSync = false;
	[HideInInspector] public bool forceStall = false;
	[HideInInspector] public float forceBrake = 0;
	[HideInInspector] public float parkBrake;
	[HideInInspector] public float shiftBrake = 0f;
	[HideInInspector] public float TowHitchPressure = 0f;
	[HideInInspector] public float blinkerFreq = 1f;
	[HideInInspector] public Material CarMaterial;
	public VehicleInfo.AutoShiftModes AutoShiftMode;
	[HideInInspector] public VehicleInput vInput;
	[HideInInspector] public VehicleSound vSound;
	[HideInInspector] public VehicleLights vLights;
	[HideInInspector] public VehicleCamera vCamera;
	[HideInInspector] public VPVehicleController vpSource;
	[HideInInspector] public VehiclePhysics.DataBus vIO;
	[HideInInspector] public TrailerControl trailer;
	/// <summary>
	/// State shared with the other vehicle scripts; filled in every frame from the physics data
	/// bus.
	/// </summary>
	public VehicleInfo.VehicleSharedData Data = new VehicleInfo.VehicleSharedData();
	public float Shininess = 1f;
	/// <summary>
	/// Distance from the pivot to PointFront and PointRear along the vehicle's forward axis.
	/// </summary>
	public float HalfVehicleLength = 2.5f;
	public VehicleInfo.WheelLodData WheelLod = new VehicleInfo.WheelLodData();
	/// <summary>
	/// Set to 1 by StartEngine and to 0 whenever the engine is stopped or stalls.
	/// </summary>
	[HideInInspector] public float allowedThrottle = 1f;


	private void Awake() {
		// VPVehicle controller shared data script
		vpSource = GetComponent<VPVehicleController>();
		// Later reads and writes in this class go through this bus, so the controller must be on
		// the same object.
		vIO = vpSource.data;
		vpSource.disableContactProcessing = true;
		// VehicleComponent scripts
		vInput = GetComponent<VehicleInput>();
		vSound = GetComponent<VehicleSound>();
		vLights = GetComponent<VehicleLights>();
		vCamera = FindObjectOfType<VehicleCamera>();
		// calculate
		vIO.Set(Channel.Input, 9, -1);
		isMoto = gReg.IsMoto(Type);
		parkBrake = 0.5f;
	}

	private void Start() {
		// Data and WheelLod initialization need vpSource from Awake, which is why this runs in
		// Start.
		Data.Initialize(vpSource);
		WheelLod.Initialize(vpSource.axles);
		vCamera.allCarFlares = transform.GetComponentsInChildren<wsFlareCar>();
		SetQualityLevel();
	}

	private void Update() {
		// Vehicle Main data
		updateVehicleData();
		// Wheel averaging reads indices 0 to 3, so it is skipped for vehicles without regular
		// wheels.
		if (Data.RegularWheels) {
			// Wheel states & Slip data
			updateData();
		}
		// Set new engine state if have to
		if ((vIO.Get(Channel.Vehicle, 2) == 1) || forceStall) { OnEngineStall(); }
		// Wheel meshes LOD
		if (WheelLod.isUsable) { lodWheels( ((Mathf.Abs(vCamera.yawAngle) > 12f) && (Mathf.Abs(vCamera.yawAngle) < 172f) && (vCamera.ViewMode != VehicleCamera.ViewModes.Top)) ? 1 : 0 ); }
		StuckFailCheck();
	}


	// Generic informations about the car
	private void updateVehicleData() {
		// The engine only counts as running after releaseBrakes sets StarterAudioSync, i.e. once
		// the starter clip has finished.
		Data.IsRunning = (vIO.Get(Channel.Vehicle, 3) == 1) && StarterAudioSync;
		Data.IsShifting = vIO.Get(Channel.Vehicle, 13) == 1;
		Data.Gear = vIO.Get(Channel.Vehicle, 11);

		vCamera.reverse = Data.Gear < 0;
		Data.VeloInReverse = vIO.Get(Channel.Vehicle, 0) < 0;
		// Bus values are scaled by 1000; a raw 12500 gives Velo 12.5 and VeloKmh 45 (m/s times
		// 3.6).
		Data.Velo = Mathf.Abs(vIO.Get(Channel.Vehicle, 0) / 1000f);
		Data.VeloKmh = vCamera.kmh = Data.Velo * 3.6f;
		Data.Rpm = vIO.Get(Channel.Vehicle, 1) / 1000;
		
		Data.RpmPosition = Data.Rpm / Data.RpmMax;
		// Rpm mapped between idle and max: with idle 800, max 6800 and rpm 3800 this gives 3000 /
		// 6000 = 0.5.
		Data.RpmPositionAbs = (Data.Rpm - Data.RpmIdle) / (Data.RpmMax - Data.RpmIdle);
		Data.TorqueCurrent = vIO.Get(Channel.Vehicle, 6) / 1000f;
	}

	// Acumulated shared wheels data
	private void updateData() {
		// Wheels 0 and 1 are averaged as the front pair and 2 and 3 as the rear pair.
		Data.SuspensionCombinedFront = (Data.Wheels[0].suspensionCompression + Data.Wheels[1].suspensionCompression) * 0.5f;
		Data.SuspensionCombinedRear = (Data.Wheels[2].suspensionCompression + Data.Wheels[3].suspensionCompression) * 0.5f;
		float slipSum = 0;
		foreach (var wheel in Data.Wheels) {
			if (wheel.grounded) {
				slipSum += wheel.combinedTireSlip;
			}
		}
		// Only grounded wheels add slip, but the sum is divided by every wheel state, so two
		// grounded wheels with slip 0.4 and 0.2 on a four-wheel car give 0.6 / 4 = 0.15 before the
		// curve; braking above 0.3 picks the brake curve.
		if (vInput.Brake > 0.3f) { Data.SlipFactorCombined = Data.SlipBrakeRatio.Convert01(slipSum / vpSource.wheelState.Length); }
		else { Data.SlipFactorCombined = Data.SlipRatio.Convert01(slipSum / vpSource.wheelState.Length); }
	}

	// Read body collision data
	private void OnCollisionEnter(Collision cInfo) {
		// Only contacts whose first point is on the chassis collider are recorded; wheel hits are
		// ignored here.
		if (cInfo.contacts.Length > 0 && cInfo.contacts[0].thisCollider.tag == "ChassisTag") {
			Data.HitCollider = cInfo.contacts[0].otherCollider;
			if (Data.HitCollider.tag != "WheelTag") { Data.HitMaterial = Data.HitCollider.sharedMaterial; }
			Data.ImpactStrength = cInfo.relativeVelocity;
			Data.ImpactNormal = cInfo.contacts[0].normal;
			Data.Contact = true;
			// adjust collider to true parent gameObject if is a nested system
			if (Data.HitCollider.gameObject.layer != 8) {
				if (Data.HitCollider.transform.parent && Data.HitCollider.transform.parent.tag == "NpcStatic") {
					NpcStatic nsScript = Data.HitCollider.transform.parent.GetComponent<NpcStatic>();
					nsScript.DoAlarmNow();
				}

				if (Data.HitCollider.tag == "Obstacle") {
					// Assumes an Obstacle-tagged collider has a parent carrying ObstacleControl.
					ObstacleControl osScript = Data.HitCollider.transform.parent.GetComponent<ObstacleControl>();
					osScript.beHitted();
				}
				// tolerance when the vehicle is in damaged state
				if (!immun) { damage = immun = true; StartCoroutine(grandImmunity(0.4f)); }
			}
		}
	}

	// Sync body collision data while hitting something
	private void OnCollisionStay(Collision cInfo) {
		// Updates only continue a contact opened by OnCollisionEnter; the first stay call without
		// a chassis contact clears all hit and scrape data.
		if (Data.Contact && cInfo.contacts.Length > 0 && cInfo.contacts[0].thisCollider.tag == "ChassisTag") {
			Data.HitCollider = cInfo.contacts[0].otherCollider;
			if (Data.HitCollider.tag != "WheelTag") { Data.HitMaterial = Data.HitCollider.sharedMaterial; }
			Data.ScrapeStrength = cInfo.relativeVelocity;
			Data.ScrapeNormal = cInfo.contacts[0].normal;
		} else if (Data.Contact) {
			Data.Contact = false;
			Data.HitCollider = null; Data.HitMaterial = null;
			Data.ScrapeStrength = Data.ScrapeNormal = Data.ImpactStrength = Data.ImpactNormal = Vector3.zero;
		}
	}

	// Start the vehicle ignition
	public void StartEngine() {
		// Acts as a toggle: starts the engine when it is not reported running, otherwise switches
		// it off.
		if (!Data.IsRunning) {
			// Opens a 4 second window in which OnEngineStall does nothing, so the starting engine
			// can't be stalled at once.
			if (!isIgniting) { StartCoroutine(blockStall(4f)); }
			vIO.Set(Channel.Input, 9, 1);
			if (vSound && vSound.StartEngine.enabled) { 
				vSound.StartEngine.source.Play();
				// Brakes are held for the blended part of the starter clip; a 2 s clip with
				// StartBlendFactor 0.6 releases at 1.2 s and marks the engine running at 2 s.
				StartCoroutine(releaseBrakes(vSound.StartEngine.source.clip.length * vSound.StartBlendFactor, vSound.StartEngine.source.clip.length));
			} else { StartCoroutine(releaseBrakes(0f, 0f)); }
			if (vLights) {
				if (vLights.HeadlightMode == VehicleLights.HeadlightModes.FixedByAngle || vLights.HeadlightMode == VehicleLights.HeadlightModes.SwitchableDefaultOn) { switchHeadlight = true; }
			}
			AutoShiftMode = VehicleInfo.AutoShiftModes.Drive;
			allowedThrottle = 1f;
			parkBrake = 0;
		} else {
			if (vLights) { 
				if (vLights.HeadlightMode == VehicleLights.HeadlightModes.FixedByAngle || vLights.HeadlightMode == VehicleLights.HeadlightModes.SwitchableDefaultOn) { switchHeadlight = false; }
			}
			if (vSound && vSound.StopEngine.enabled) { vSound.StopEngine.source.Play(); }
			setExhaust(false);
			vIO.Set(Channel.Input, 9, -1);
			allowedThrottle = 0f;
			parkBrake = 1f;
			AutoShiftMode = VehicleInfo.AutoShiftModes.Park;
			StarterAudioSync = false;
			// Stopping by hand also spawns the starter button prompt if needed.
			checkStarterButton();
		}
	}

	/// <summary>
	/// forceBrake is held at 1 during span, then released together with turning the exhaust on;
	/// StarterAudioSync is set only after the full clip length.
	/// </summary>
	IEnumerator releaseBrakes(float span, float total) {
		parkBrake = 0;
		forceBrake = 1f;
		yield return new WaitForSeconds(span);
		setExhaust(true);
		forceBrake = 0;
		yield return new WaitForSeconds(total - span);
		StarterAudioSync = true;
	}

	IEnumerator blockStall(float span) {
		isIgniting = true;
		yield return new WaitForSeconds(span);
		isIgniting = false;
	}

	private void OnEngineStall() {
		// don't allow disable the engine inside the ignition period
		if (!isIgniting && vIO.Get(Channel.Input, 9) > -1) {
			if (vLights) {
				if (vLights.HeadlightMode == VehicleLights.HeadlightModes.FixedByAngle || vLights.HeadlightMode == VehicleLights.HeadlightModes.SwitchableDefaultOn) { switchHeadlight = false; }
			}
			if (vSound && vSound.StopEngine.enabled) { vSound.StopEngine.source.Play(); }
			setExhaust(false);
			vIO.Set(Channel.Input, 9, -1);
			// Gives the body a small instant velocity change upward and backward at a point offset
			// by CombinedAxlePosition.
			gameObject.GetComponent<Rigidbody>().AddForceAtPosition( 
				transform.up * 0.085f - transform.forward * 0.2f,
				new Vector3(transform.position.x, transform.position.y + Data.CombinedAxlePosition.y, transform.position.z + Data.CombinedAxlePosition.x),
			ForceMode.VelocityChange);
			allowedThrottle = 0f;
			parkBrake = 1f;
			AutoShiftMode = VehicleInfo.AutoShiftModes.Park;
			StarterAudioSync = false;
			forceStall = false;
			checkStarterButton();
		}
	}

	private void checkStarterButton() {
		// Spawns the starter prefab only when none exists and, if a GamePlayControl is present,
		// its mission is not done.
		if (!FindObjectOfType<VehicleStarterButton>()) { 
			bool ok = true;
			if (FindObjectOfType<GamePlayControl>()) { ok = !FindObjectOfType<GamePlayControl>().missionDone; }
			if (ok) { Instantiate(Resources.Load("Effects/vehicleStarter"), Vector3.zero, Quaternion.identity); }
		}
	}

	// TC install for vehicles with torque converter instead of clutch
	public void MakeTCCapable() {
		// Forces a manual gearbox with no auto shift, then writes 1 to input slot 5; the null
		// check covers calls made before Awake.
		vpSource.gearbox.type = VehiclePhysics.Gearbox.Type.Manual;
		vpSource.gearbox.autoShift = false;
		vpSource.gearbox.allowParkInManual = false;
		if (vIO != null) { vIO.Set(Channel.Input, 5, 1); }
	}

	public bool TowHitchOk {
		get {
			if (trailer) {
				// DeltaAngle gives the shortest signed yaw difference, so 350 and 60 degrees
				// differ by 70, giving pressure 0.93 and false; the getter also stores
				// TowHitchPressure as a side effect.
				float ax = Mathf.Abs(Mathf.DeltaAngle(trailer.transform.eulerAngles.y, transform.eulerAngles.y));
				TowHitchPressure = ax / 75f;
				return TowHitchPressure >= 1f;
			}
			return false;
		}
	}

	public void SetTrailer(bool connect) {
		// The trailer is looked up in the scene only the first time; later calls reuse it.
		if (!trailer) { trailer = FindObjectOfType<TrailerControl>(); }
		if (connect && trailer && !trailer.mounted) {
			// Immunity covers the jolt of snapping the joint on so it doesn't count as a damaging
			// hit.
			StartCoroutine(grandImmunity(1.4f));
			myJoint = gameObject.AddComponent<CharacterJoint>();
			myJoint.connectedBody = trailer.GetComponent<Rigidbody>();
			myJoint.anchor = new Vector3(0, JointLift, JointFwd);
			myJoint.axis = Vector3.right;
			myJoint.autoConfigureConnectedAnchor = false;
			// The connected anchor is in the trailer's local space, with its forward offset taken
			// from the trailer's JointOffset.
			myJoint.connectedAnchor = new Vector3(0, -JointLift * 2f, trailer.JointOffset);
			myJoint.swingAxis = Vector3.up;
			// Twist is limited to plus or minus 25 degrees, swing to 85 degrees about up and 10
			// about the other axis; infinite break values keep the hitch from ever breaking.
			myJoint.lowTwistLimit = new SoftJointLimit() { limit = -25, bounciness = 0, spring = 0, damper = 0 };
			myJoint.highTwistLimit = new SoftJointLimit() { limit = 25, bounciness = 0, spring = 0, damper = 0 };
			myJoint.swing1Limit = new SoftJointLimit() { limit = 85, bounciness = 0, spring = 0, damper = 0 };
			myJoint.swing2Limit = new SoftJointLimit() { limit = 10, bounciness = 0, spring = 0, damper = 0 };
			myJoint.breakForce = myJoint.breakTorque = Mathf.Infinity;
			myJoint.enableCollision = false;
			vCamera.SetViewData(trailer.transform);
			trailer.mounted = true;
		} else if (trailer && trailer.mounted) {
			if (myJoint) { Destroy(myJoint); }
			vCamera.SetViewData(null);
			trailer.mounted = false;
		}
	}

	private void debugTestTrailers() {
		// Pressing L toggles the trailer attachment.
		if (Input.GetKeyUp(KeyCode.L) && trailer) { SetTrailer(!trailer.mounted); }
	}

	public bool BlinkerSwapper { get; private set; }

	// Simple blinkers sequence
	public VehicleInfo.BlinkModes BlinkMode {
		get { return lastBlinkMode; }
		set {
			if (value != lastBlinkMode) {
				// The blink coroutine starts only on a change from Off; switching between non-Off
				// modes keeps the running one.
				if ((value != VehicleInfo.BlinkModes.Off) && (lastBlinkMode == VehicleInfo.BlinkModes.Off)) { StartCoroutine(swapFrequenceBaseState()); }
				lastBlinkMode = value;
			}
		}
	}

	IEnumerator swapFrequenceBaseState() {
		if (vSound) {
			vSound.BlinkerPlaySpecificSound(1); // 1st frequency for blinker
			// Waits until the first-frequency blinker sound ends before switching to the normal
			// loop sound.
			while (vSound.Blinker.On.enabled && vSound.Blinker.On.source.isPlaying) {
				yield return new WaitForEndOfFrame();
			}
			vSound.BlinkerPlaySpecificSound(0); // normalize frequency for blinker
			yield return new WaitForSeconds(vSound.Blinker.LoopGapBeforeTick);
		} else { yield return new WaitForSeconds(blinkerFreq); }
		// One cycle lasts twice blinkerFreq; with blinkerFreq 1 BlinkerSwapper is false for the
		// first second and true for the second, then the timer restarts. Unscaled time keeps
		// blinking when the game is paused.
		float timer = 0f, toff = Time.unscaledTime, freq = blinkerFreq * 2f;
		while (lastBlinkMode != VehicleInfo.BlinkModes.Off) {
			timer = Time.unscaledTime - toff;
			BlinkerSwapper = (timer > freq * 0.5f) ? true : false;
			if (timer > freq) { 
				toff = Time.unscaledTime;
			}
			yield return new WaitForEndOfFrame();
		}
		// Setting BlinkMode to Off ends the loop, stops the blinker sound and leaves the swapper
		// off.
		if (vSound) { vSound.BlinkerPlaySpecificSound(-1); }
		BlinkerSwapper = false;
	}

	IEnumerator grandImmunity(float duration) {
		immun = true;
		yield return new WaitForSeconds(duration);
		immun = false;
	}

	// Two points of car front/rear area for CubicSearches
	public Vector3 PointFront { get { return transform.position + transform.forward * HalfVehicleLength; } }
	/// <summary>
	/// With the default 2.5 the points lie 2.5 units ahead of and behind the pivot along the
	/// current heading.
	/// </summary>
	public Vector3 PointRear { get { return transform.position - transform.forward * HalfVehicleLength; } }
	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.green; Gizmos.DrawSphere(PointFront, 0.25f);
		Gizmos.color = Color.cyan; Gizmos.DrawSphere(PointRear, 0.25f);
	}

	// This applies LOD for wheels meshes and materials without auto LOD mecanism from Unity
	private void lodWheels(int lvl) {
		// Materials and meshes are reassigned only when the requested level differs from the
		// stored one.
		if (lvl != WheelLod.Level) {
			if (lvl == 0) {
				// Left and right wheel arrays are indexed together, so both must have the same
				// length.
				for (int i = 0, j = WheelLod.LeftWheels.Length; i < j; i++) {
					if (WheelLod.canLodMesh) {
						WheelLod.LeftWheels[i].mesh = WheelLod.ModelLeftLo;
						WheelLod.RightWheels[i].mesh = WheelLod.ModelRightLo;
					}
					if (WheelLod.canLodMaterial) {
						Renderer rLeft = WheelLod.LeftWheels[i].gameObject.renderer;
						Material m = WheelLod.MaterialLo;
						WheelLod.RightWheels[i].gameObject.renderer.sharedMaterial = m;
						rLeft.sharedMaterial = m;
						if (WheelLod.hasCaliper) {
							foreach (var rend in WheelLod.Calipers) { rend.sharedMaterial = WheelLod.MaterialLo; }
						}
					}
				}
				WheelLod.Level = 0;
			} else if (lvl == 1) {
				for (int i = 0, j = WheelLod.LeftWheels.Length; i < j; i++) {
					if (WheelLod.canLodMesh) {
						WheelLod.LeftWheels[i].mesh = WheelLod.ModelLeftHi;
						WheelLod.RightWheels[i].mesh = WheelLod.ModelRightHi;
					}
					if (WheelLod.canLodMaterial) {
						Renderer rLeft = WheelLod.LeftWheels[i].gameObject.renderer;
						Material m = WheelLod.MaterialHi;
						WheelLod.RightWheels[i].gameObject.renderer.sharedMaterial = m;
						rLeft.sharedMaterial = m;
						if (WheelLod.hasCaliper) {
							foreach (var rend in WheelLod.Calipers) { rend.sharedMaterial = WheelLod.MaterialHi; }
						}
					}
				}
				WheelLod.Level = 1;
			}
		}
	}

	// retrive wheels grounded state to access contextualized data and events of the vehicle
	private void StuckFailCheck() {
		// Motorcycles never build up stuck time; other vehicles count it while any of the four
		// wheels is airborne.
		if (!isMoto) {
			if (!Data.Wheels[0].grounded || !Data.Wheels[1].grounded || !Data.Wheels[2].grounded || !Data.Wheels[3].grounded) { stuckTreshold += Time.deltaTime; } 
			else { stuckTreshold = 0; }
		} else { stuckTreshold = 0; }
		// Reported stuck after more than 3 s in a row with a wheel off the ground, or whenever the
		// vehicle drops below y = -2.
		Stucking = (stuckTreshold > 3f) || (transform.position.y < -2f);
	}

	// turn on or off the vehicle exhaust
	private void setExhaust(bool state) {
		if (GetComponent<VehicleExhaust>()) { GetComponent<VehicleExhaust>().State(state); }
	}

	// trough player death manager
	public void startCamCorrection(float neutralize) {
		// Forwards to VehicleCameraSetup only if that component is on the same object.
		if (GetComponent<VehicleCameraSetup>()) { GetComponent<VehicleCameraSetup>().StartCorrection(neutralize); } 
	}

	// apply graphics for speedblur volume type & disable credits/extra data dependency
	private void SetQualityLevel() {
		if (gSys.Settings.Quality != QualityStage.Low) {
			// Every quality above Low gets the volume effect, parented to the vehicle at 1.545
			// units up.
			var vfx = Instantiate(Resources.Load<GameObject>("Effects/volumeFx")) as GameObject;
			vfx.transform.parent = transform; vfx.transform.localPosition = new Vector3(0f, 1.545f, 0f); vfx.transform.localRotation = Quaternion.identity;
		}
		if (gSys.Settings.Quality == QualityStage.Low && GetComponent<VehicleExhaust>()) { Destroy(GetComponent<VehicleExhaust>()); }
		// On Low and Medium this getter also swaps the body and QualityAffectedParts to the
		// simplified material.
		CarMaterial = getCarMaterial;
		if (WheelLod.isUsable) { 
			for (int i = 0, j = WheelLod.LeftWheels.Length; i < j; i++) {
				if (WheelLod.canLodMesh && gSys.Settings.Quality == QualityStage.Low) {
					WheelLod.LeftWheels[i].mesh = WheelLod.ModelLeftLo;
					WheelLod.RightWheels[i].mesh = WheelLod.ModelRightLo;
				}
				Renderer rLeft = WheelLod.LeftWheels[i].gameObject.renderer;
				// getWheelMaterial runs once per wheel; on Low and Medium it returns the same
				// loaded material each time.
				Material m = getWheelMaterial;
				WheelLod.RightWheels[i].gameObject.renderer.sharedMaterial = m;
				rLeft.sharedMaterial = m;
			}
			if (WheelLod.hasCaliper) {
				// Calipers end up sharing whatever material the first left wheel now has.
				foreach (var rend in WheelLod.Calipers) { rend.sharedMaterial = WheelLod.LeftWheels[0].gameObject.renderer.sharedMaterial; }
			}
			if (gSys.Settings.Quality == QualityStage.Low) { WheelLod.Disable(); }
		}
	}

	// retrive car chassis material from inside & apply shader changes in true meshes
	private Material getCarMaterial {
		get {
			Material orig = transform.FindChild("Body").renderer.sharedMaterial;
			switch (gSys.Settings.Quality) {
			case QualityStage.Low: case QualityStage.Medium:
				Material lowMat = Resources.Load<Material>("Player/_lowChassisMat");
				// SetTexture changes the loaded material itself, so every renderer using it gets
				// these textures.
				lowMat.SetTexture("_MainTex", orig.GetTexture("_MainTex"));
				lowMat.SetTexture("_Cube", orig.GetTexture("_Cube"));
				transform.FindChild("Body").renderer.sharedMaterial = lowMat;
				if (QualityAffectedParts.Length > 0) {
					foreach(Renderer rend in QualityAffectedParts) { 
						rend.sharedMaterial = null;
						rend.sharedMaterial = lowMat;
					}
					// Emptying the array makes later calls skip re-applying the material to these
					// parts.
					QualityAffectedParts = new Renderer[0];
				}
				return lowMat;
			default:
				return orig;
			}
		}
	}

	// simplified material for wheel
	private Material getWheelMaterial {
		get {
			// The first left wheel's current material supplies the textures copied into the
			// simplified one.
			Material orig = WheelLod.LeftWheels[0].gameObject.renderer.sharedMaterial;
			switch (gSys.Settings.Quality) {
			case QualityStage.Low: case QualityStage.Medium:
				Material lowMat = Resources.Load<Material>("Player/_lowWheelMat");
				lowMat.SetTexture("_MainTex", orig.GetTexture("_MainTex"));
				lowMat.SetTexture("_Cube", orig.GetTexture("_Cube"));
				return lowMat;
			default:
				return orig;
			}
		}
	}
}
