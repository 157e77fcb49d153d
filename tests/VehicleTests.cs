/*
 * Scene tests for the player vehicle. Car wires a car's controller, core, input, sound, lights and
 * four wheels after creating the camera and game play control, and activates it last. Each test
 * then drives the host with keys, axes, mouse, touches or tilt and advances time. Results are read
 * from the controller's data bus: In reads the Input channel, and Phys writes Vehicle-channel
 * values that the car then reacts to. Trailer, collision targets, tone areas and a driver rig are
 * built the same way.
 */
using UnityEngine;
using Xunit;
using static UnityEngine.Host;
using static InputData;
using static VehicleInfo;
using static VehicleCamera;

// jobs 12-17: the player car's input, core, trailer, selective tone and driver rig
public class VehicleTests : SceneTest, System.IDisposable
{
	/// <summary>
	/// Set by each call to Car. wheels keeps the four model filters; even indices are left wheels
	/// and i / 2 is the axle.
	/// </summary>
	VehicleCOM com;
	VehicleInput input;
	VehicleSound sound;
	VehicleLights lights;
	VehicleCamera cam;
	GamePlayControl gpc;
	VPVehicleController vp;
	MeshFilter[] wheels = new MeshFilter[4];

	// the host only logs exceptions inside a frame: none may happen
	public void Dispose()
	{
		// xUnit disposes the class after each test, so this runs once per test.
		Assert.DoesNotContain(Log, line => line.StartsWith("Error"));
	}

	static Material Mat(string name, float intensity = -1f)
	{
		var m = new Material(Shader.Find(name)) { name = name };
		if (intensity >= 0f) m.SetFloat("_Intensity", intensity);
		return m;
	}

	static T Part<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static AudioSource Sfx(GameObject parent, float seconds = 1f)
	{
		var source = Part<AudioSource>(parent, "sfx");
		// The clip is seconds * 1000 samples at 1000 Hz, so it plays for the given seconds.
		source.clip = AudioClip.Create("clip", (int)(seconds * 1000), 1, 1000, false);
		return source;
	}

	static VehicleSound.SoundNode Node(GameObject car, float seconds)
	{
		return new VehicleSound.SoundNode { enabled = true, source = Sfx(car, seconds) };
	}

	// the player car as a level holds it, after the scene's camera and game play control
	GameObject Car(System.Action<GameObject> inspector = null)
	{
		// The inspector callback runs on the still inactive car, after everything below is wired.
		cam = new GameObject("Camera", typeof(VehicleCamera)).GetComponent<VehicleCamera>();
		gpc = new GameObject("GamePlay", typeof(GamePlayControl)).GetComponent<GamePlayControl>();
		var go = new GameObject("Car");
		go.SetActive(false);
		go.tag = "Player";
		vp = go.AddComponent<VPVehicleController>();
		com = go.AddComponent<VehicleCOM>();
		input = go.AddComponent<VehicleInput>();
		sound = go.AddComponent<VehicleSound>();
		lights = go.AddComponent<VehicleLights>();
		Part<MeshRenderer>(go, "Body").sharedMaterial = Mat("paint", 1f);
		vp.axles = new[] { new VPAxle(), new VPAxle() };
		for (int i = 0; i < 4; i++)
		{
			var wc = Part<VPWheelCollider>(go, "wheel" + i);
			wheels[i] = Part<MeshFilter>(wc.gameObject, "model");
			wheels[i].gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("rim", 2f);
			wc.wheelTransform = wheels[i].transform;
			if (i % 2 == 0) vp.axles[i / 2].leftWheel = wc; else vp.axles[i / 2].rightWheel = wc;
		}
		sound.StartEngine = Node(go, 1f); sound.StopEngine = Node(go, 1f); sound.Brake = Node(go, 1f);
		// The blinker's on sound lasts 0.3 s and its tick 0.1 s; the blinker test expects the tick
		// looping once the on sound is over.
		sound.Blinker.On = Node(go, 0.3f); sound.Blinker.Tick = Node(go, 0.1f);
		foreach (var light in new[] { lights.Headlight, lights.BrakeLight, lights.Blinker.Left, lights.Blinker.Right, lights.ReverseLight })
			light.renderer = Part<MeshRenderer>(go, "light");
		if (inspector != null) inspector(go);
		go.SetActive(true);
		return go;
	}

	// the scene's trailer with its lights, sounds and shadow
	static TrailerControl Trailer()
	{
		var go = new GameObject("Trailer");
		go.SetActive(false);
		go.transform.position = new Vector3(0f, 0.6f, -5f);
		var t = go.AddComponent<TrailerControl>();
		t.BrakeLight = Part<MeshRenderer>(go, "brake");
		t.BrakeGlow = new[] { Part<MeshRenderer>(go, "glow").gameObject.AddComponent<wsFlareCar>() };
		t.Reverse = Part<MeshRenderer>(go, "reverse");
		t.SfxRolling.Source = Sfx(go); t.SfxBrake.Source = Sfx(go);
		t.SfxLink = Sfx(go); t.SfxUnlink = Sfx(go); t.SfxContact = Sfx(go);
		t.Shadow.source = go.transform;
		t.Shadow.ShadowMesh = new GameObject("Shadow").AddComponent<MeshRenderer>();
		go.SetActive(true);
		return t;
	}

	// what a body may hit: a parked car with its alarm, an obstacle, a wall on layer 8
	static Collider[] Targets()
	{
		// Returns the parked car's body, the cone and the wall in that order; the collision tests
		// index them as 0, 1 and 2. The cone's collider is a child of its ObstacleControl, so Of
		// finds it.
		var parked = new GameObject("Parked");
		parked.SetActive(false);
		parked.tag = "NpcStatic";
		var npc = parked.AddComponent<NpcStatic>();
		npc.AlarmLoop = Sfx(parked);
		npc.AlarmQuit = Sfx(parked);
		var body = Part<BoxCollider>(parked, "body");
		body.tag = "NpcStatic";
		parked.SetActive(true);
		var obstacle = Part<BoxCollider>(new GameObject("Cone", typeof(ObstacleControl)), "cone");
		obstacle.tag = "Obstacle";
		var wall = new GameObject("Wall").AddComponent<BoxCollider>();
		wall.gameObject.layer = 8;
		return new Collider[] { body, obstacle, wall };
	}

	static Collision Hit(Collider own, Collider other)
	{
		return new Collision { contacts = new[] { new ContactPoint { thisCollider = own, otherCollider = other, normal = Vector3.left } }, relativeVelocity = new Vector3(5f, 0f, 0f) };
	}

	static T Of<T>(Collider c) { return c.transform.parent.GetComponent<T>(); }

	int In(int index) { return vp.data.Get(Channel.Input, index); }
	void Phys(int index, int value) { vp.data.Set(Channel.Vehicle, index, value); }
	void Grounded(bool on) { foreach (var state in vp.wheelState) state.grounded = on; }

	static void Tap(KeyCode key)
	{
		Key(key, true);
		Frame();
		Key(key, false);
		Frame();
	}

	static void Touch(Vector2 position, TouchPhase phase, int finger = 0, float dx = 0f)
	{
		// The touch stays in Touches for later frames until it is cleared or replaced.
		Touches.Clear();
		Touches.Add(new Touch { fingerId = finger, position = position, phase = phase, deltaPosition = new Vector2(dx, 0f) });
		Frame();
	}

	[Fact]
	public void Job12_DesktopKeysAndMouseDriveTheCar()
	{
		Host.DeviceType = UnityEngine.DeviceType.Desktop;
		Car();
		Frame();
		Key(KeyCode.UpArrow, true); // smoothed: throttle 0.5 s, steer 0.1 s, brake 0.25 s
		Key(KeyCode.Space, true);
		Axes["Horizontal"] = -1f;
		Run(0.1f);
		// 0.1 s of the 0.5 s throttle ramp is about 2000 of 10000, while steer is full after its
		// 0.1 s.
		Assert.InRange(In(Throttle), 1999, 2000);
		Assert.InRange(In(Steer), -10000, -9999);
		Assert.Equal(10000, In(Handbrake));
		Assert.Equal(5000, In(Brake)); // park brake only
		Key(KeyCode.UpArrow, false);
		Key(KeyCode.DownArrow, true);
		Run(0.1f);
		Assert.Equal(0, In(Throttle));
		// 0.1 s of the 0.25 s brake ramp is 4000; adding the park brake's 5000 gives 9000.
		Assert.Equal(9000, In(Brake));
		Tap(KeyCode.Y);
		Assert.Equal(AutoShiftModes.Reverse, com.AutoShiftMode);
		Tap(KeyCode.A);
		Assert.Equal(AutoShiftModes.Drive, com.AutoShiftMode);
		Tap(KeyCode.I);
		Assert.True(In(9) == 1 && sound.StartEngine.source.isPlaying);
		Tap(KeyCode.Alpha2);
		Assert.Equal(BlinkModes.Hazard, com.BlinkMode);
		Tap(KeyCode.Alpha1); // any blinker key turns the blinker off
		Tap(KeyCode.Alpha3);
		Assert.Equal(BlinkModes.Right, com.BlinkMode);
		Tap(KeyCode.Alpha4);
		Assert.True(lights.Headlight.stateCurrent);
		Tap(KeyCode.Tab);
		// Tab moves input index 6 on by one; the wrap test shows it cycling through 0 to 5.
		Assert.Equal(1, In(6));
		Tap(KeyCode.T);
		Assert.Equal(ViewModes.Top, cam.ViewMode);
		Tap(KeyCode.F);
		Assert.Equal(ViewModes.Near, cam.ViewMode);
		Tap(KeyCode.R);
		Assert.Equal(ViewModes.Default, cam.ViewMode);
		MousePosition = new Vector3(640f, 500f, 0f);
		Axes["Mouse X"] = 3f;
		Mouse(0, true);
		Frame();
		Assert.Equal(15f, cam.yawAngle); // clamped per frame
		input.triggerGearUp = true;
		Frame();
		Assert.Equal(1, In(7));
		input.triggerGearDown = true;
		Frame();
		Assert.Equal(-1, In(7));
	}

	[Fact]
	public void Job13_TouchControlsDriveTheCar()
	{
		gSys.Settings.ControlWheelSize = 2;
		Car();
		Frame();
		var keys = input.mKeys;
		// The rect's centre (1152, 324) puts the 0.9 and 0.45 anchors on a 1280 by 720 screen.
		Assert.Equal(new Rect(1062.5f, 234.5f, 179f, 179f), keys.Gas.pixelInset); // 112 px x1.6 at (0.9, 0.45)
		Assert.Equal(new Rect(40f, 278f, 402f, 402f), keys.Wheel.placement); // 240 px x1.6 + 2 steps of 9
		// The first gas touch only shifts into Drive; throttle follows on the next touch.
		Touch(keys.Gas.pixelInset.center, TouchPhase.Stationary);
		Assert.True(com.AutoShiftMode == AutoShiftModes.Drive && In(Throttle) == 0);
		Touch(keys.Gas.pixelInset.center, TouchPhase.Stationary);
		Assert.True(In(Throttle) > 0);
		Touch(keys.Reverse.pixelInset.center, TouchPhase.Stationary);
		Assert.Equal(AutoShiftModes.Reverse, com.AutoShiftMode);
		Touch(keys.Brake.pixelInset.center, TouchPhase.Stationary);
		Assert.True(In(Brake) > 5000);

		Vector2 hub = keys.Wheel.texCenter;
		// A second finger grabs the wheel above its hub and drags to its right, a quarter turn
		// read as -90.
		Touch(hub + new Vector2(0f, 150f), TouchPhase.Began, 1);
		Touch(hub + new Vector2(150f, 0f), TouchPhase.Moved, 1);
		Assert.Equal(-90f, keys.Wheel.angle, 3);
		Run(0.06f);
		Assert.InRange(In(Steer), 1900, 2000); // 90 of 460 degrees
		var draw = Gui.Find(g => g.Kind == "DrawTexture");
		Assert.Equal(keys.Wheel.placement, draw.Position);
		Assert.Equal(-1f, draw.Matrix.m01, 3); // drawn turned by 90 degrees
		Touch(hub + new Vector2(150f, 0f), TouchPhase.Ended, 1);
		Touches.Clear();
		Run(0.2f);
		Assert.True(keys.Wheel.angle == 0f && In(Steer) == 0); // turned back when let go

		Touch(keys.AreaBlinkLeft.center, TouchPhase.Ended);
		Touches.Clear();
		Assert.Equal(BlinkModes.Left, com.BlinkMode);
		Run(1.45f);
		Assert.True(keys.FlasherLeft.enabled && !keys.FlasherRight.enabled);
		Touch(keys.AreaCamTop.center, TouchPhase.Ended);
		Assert.Equal(ViewModes.Top, cam.ViewMode);
		// A moving third finger away from the controls turns the camera by its delta, 8 here.
		Touch(new Vector2(640f, 500f), TouchPhase.Moved, 2, 8f);
		Assert.Equal(8f, cam.yawAngle);
	}

	[Fact]
	public void Job14_EngineStartDataStallAndStarterButton()
	{
		// With SwitchableDefaultOn the headlight switches on when the engine starts.
		Car(go => go.GetComponent<VehicleLights>().HeadlightMode = VehicleLights.HeadlightModes.SwitchableDefaultOn);
		Frame();
		com.StartEngine();
		Assert.Equal(1, In(9));
		Assert.True(sound.StartEngine.source.isPlaying && com.switchHeadlight && com.AutoShiftMode == AutoShiftModes.Drive);
		Phys(3, 1);
		Run(0.4f);
		Assert.Equal(10000, In(Brake)); // held until the start sound's blend point
		Assert.False(com.Data.IsRunning);
		Run(0.7f);
		Assert.True(In(Brake) == 0 && com.Data.IsRunning);

		// These bus values are expected back scaled by 1000: -5000 as 18 km/h in reverse (5 m/s),
		// 3000000 as 3000 rpm and 250000 as 250 torque.
		Phys(0, -5000); Phys(1, 3000000); Phys(6, 250000); Phys(11, -1); Phys(13, 1);
		Grounded(true);
		foreach (var state in vp.wheelState) { state.combinedTireSlip = 1.75f; state.suspensionCompression = 0.2f; }
		Frame();
		var d = com.Data;
		Assert.True(d.VeloInReverse && d.IsShifting && cam.reverse && lights.ReverseLight.stateCurrent);
		Assert.Equal(18f, d.VeloKmh, 3);
		Assert.Equal(3000f, d.Rpm);
		Assert.Equal(250f, d.TorqueCurrent);
		Assert.Equal(0.5f, d.SlipFactorCombined, 3);
		Assert.Equal(0.2f, d.SuspensionCombinedFront, 3);

		Run(3f);
		// Phys(2, 1) stalls the engine: index 9 reads -1, the stop sound plays, the headlight goes
		// off, the gear goes to Park, throttle is capped at 0, and a starter button appears.
		Phys(2, 1);
		Frame();
		Assert.Equal(-1, In(9));
		Assert.True(sound.StopEngine.source.isPlaying && !com.switchHeadlight && com.AutoShiftMode == AutoShiftModes.Park);
		Assert.Equal(0f, com.allowedThrottle);
		var starter = Object.FindObjectOfType<VehicleStarterButton>();
		Assert.NotNull(starter);
		Phys(2, 0);
		// With Phys(2, 0), a touch ending at the screen centre presses the button, which restarts
		// the engine and removes the button.
		Touch(new Vector2(640f, 360f), TouchPhase.Ended);
		Frame();
		Assert.True(In(9) == 1 && starter == null);
	}

	[Fact]
	public void Job15_TrailerHitchMirrorAndLoss()
	{
		// The ground box is centred at the origin with its top at 0.5; the trailer shadow is
		// expected 0.05 above it.
		new GameObject("Ground").AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
		Car();
		gpc.InfoUi.Hitch = new GameObject("Hitch").AddComponent<GUIText>();
		var trailer = Trailer();
		var tbus = trailer.GetComponent<VPVehicleController>().data;
		Frame();
		Assert.Equal(10000, tbus.Get(Channel.Input, Brake));
		Assert.Equal(0.55f, trailer.Shadow.ShadowMesh.transform.position.y, 3); // on the ground

		// SetTrailer joins the car to the trailer's rigidbody with a CharacterJoint. A frame later
		// the trailer's brake is released, link and rolling sounds play, and the camera sits at z
		// -12.
		com.SetTrailer(true);
		Assert.Same(trailer.rigidbody, com.GetComponent<CharacterJoint>().connectedBody);
		Frame();
		Assert.Equal(0, tbus.Get(Channel.Input, Brake));
		Assert.True(trailer.SfxLink.isPlaying && trailer.SfxRolling.Source.isPlaying);
		Assert.Equal(-12f, cam.transform.position.z, 3); // camera further back
		Touch(input.mKeys.Brake.pixelInset.center, TouchPhase.Stationary);
		Phys(11, -1);
		// The car's brake carries over to the trailer's bus after 0.3 s, along with the trailer's
		// brake and reverse lights.
		Run(0.3f);
		Assert.Equal(10000, tbus.Get(Channel.Input, Brake)); // the car's brake
		Assert.True(trailer.BrakeLight.enabled && trailer.BrakeGlow[0].doEnable && trailer.Reverse.enabled);

		trailer.transform.eulerAngles = new Vector3(0f, 30f, 0f);
		Run(0.04f);
		// At 30 degrees of yaw the hitch readout shows 60%; at 76 degrees the trailer unhitches
		// and its joint is removed.
		Assert.Equal("60%", gpc.InfoUi.Hitch.text);
		trailer.transform.eulerAngles = new Vector3(0f, 76f, 0f);
		Frame();
		Assert.True(!trailer.mounted && com.GetComponent<CharacterJoint>() == null);
		Frame();
		Assert.True(trailer.SfxUnlink.isPlaying && tbus.Get(Channel.Input, Brake) == 10000);
		// The trailer counts as lost only 2 s after unhitching.
		Run(1.9f);
		Assert.False(gpc.TrailerLost);
		Run(0.1f);
		Assert.True(gpc.TrailerLost);
	}

	static IkTargets Points(float x)
	{
		// Six targets at x, heights 0 to 5 and z 1, each with yaw x * 10 + i, so sets built from
		// different x differ in every position and rotation.
		var t = new Transform[6];
		for (int i = 0; i < 6; i++)
		{
			t[i] = new GameObject("target").transform;
			t[i].position = new Vector3(x, i, 1f);
			t[i].rotation = Quaternion.Euler(0f, x * 10f + i, 0f);
		}
		return new IkTargets { Body = t[0], Look = t[1], HandLeft = t[2], HandRight = t[3], FootLeft = t[4], FootRight = t[5] };
	}

	// the motorbike's driver rig
	static DriverRigMove Driver(System.Action<DriverRigMove> inspector)
	{
		var go = new GameObject("Driver");
		go.SetActive(false);
		var rig = go.AddComponent<DriverRigMove>();
		rig.Targets = Points(1f);
		rig.Boobs = new GameObject("bone").transform;
		rig.Boobs.localEulerAngles = new Vector3(10f, 0f, 0f);
		rig.DriverMat = Mat("driver", 1f);
		inspector(rig);
		go.SetActive(true);
		return rig;
	}

	[Fact]
	public void Job16_SelectiveToneByArea()
	{
		gSys.Settings.sTone = true;
		gSys.Settings.Quality = QualityStage.High;
		gSys.LoadInfo.Car = (int)CarName.Moto;
		var player = Car(go => { go.GetComponent<VehicleCOM>().Type = CarName.Moto; go.GetComponent<VehicleCOM>().Shininess = 1.2f; });
		var driver = Driver(rig => rig.ShininessDriver = 0.8f);
		var area = new GameObject("Area").AddComponent<sToneArea>();
		area.ZoneState = sToneControl.States.Dark;
		area.Dimension = new Vector2(20f, 20f); // holds car and camera
		var tone = new GameObject("Tone").AddComponent<sToneControl>();
		tone.cNormal = Color.white;
		tone.cDark = new Color(0.2f, 0.2f, 0.4f);
		tone.myMesh = Part<MeshRenderer>(tone.gameObject, "mesh").transform;
		Material tint = tone.myMesh.renderer.sharedMaterial = Mat("tone");
		// After 3 s in the dark zone the tint reaches cDark's 0.4 blue, and every _Intensity is
		// scaled by 0.65: 1.2 to 0.78 for the body, 2 to 1.3 for the rims, 0.8 to 0.52 for the
		// driver.
		Run(3f);
		Assert.Equal(0.4f, tint.GetColor("_TintColor").b, 2);
		Assert.Equal(1.2f * 0.65f, com.CarMaterial.GetFloat("_Intensity"), 3);
		Assert.Equal(2f * 0.65f, wheels[3].renderer.sharedMaterial.GetFloat("_Intensity"), 3);
		Assert.Equal(0.8f * 0.65f, driver.DriverMat.GetFloat("_Intensity"), 3);
		player.transform.position = new Vector3(100f, 0f, 100f);
		Run(3f);
		Assert.Equal(1f, tint.GetColor("_TintColor").b, 2);
		Assert.Equal(1.2f, com.CarMaterial.GetFloat("_Intensity"), 3);
		Assert.Equal(0.8f, driver.DriverMat.GetFloat("_Intensity"), 3);
		// LoadInfo.Car is global, so it is put back for the other tests.
		gSys.LoadInfo.Car = 0;
	}

	[Fact]
	public void Job17_DriverRigFollowsTargets()
	{
		var rig = Driver(r => { r.BendBody = 0.5f; r.HandOpenRight = 0.25f; });
		var animator = rig.GetComponent<Animator>();
		Frame();
		// After one frame each IK goal takes its target's position or rotation at weight 1, with
		// body and look-at taken from the Body and Look targets.
		Assert.Equal(rig.Targets.HandRight.position, animator.GetIKPosition(AvatarIKGoal.RightHand));
		Assert.Equal(rig.Targets.FootLeft.rotation, animator.GetIKRotation(AvatarIKGoal.LeftFoot));
		Assert.Equal(1f, animator.GetIKPositionWeight(AvatarIKGoal.LeftHand));
		Assert.Equal(rig.Targets.Body.position, animator.bodyPosition);
		Assert.Equal(rig.Targets.Look.position, animator.lookAtPosition);
		var bend = animator.GetCurrentAnimatorStateInfo(1);
		// Pose values set layer times: BendBody 0.5 on layer 1's Body_bend, HandOpenRight 0.25 on
		// layer 5.
		Assert.True(bend.IsName("Body_bend") && bend.normalizedTime == 0.5f);
		Assert.Equal(0.25f, animator.GetCurrentAnimatorStateInfo(5).normalizedTime);
		rig.BoobMotion(5f, 3f);
		Assert.Equal(15f, rig.Boobs.localEulerAngles.x, 3);
		Assert.Equal(3f, rig.Boobs.localEulerAngles.y, 3);
		var other = Points(4f);
		// Retarget copies the other set's transforms onto the rig's targets, and ForceUpdate
		// applies them at once.
		rig.Targets.Retarget(other);
		Assert.Equal(other.Look.rotation, rig.Targets.Look.rotation);
		rig.ForceUpdate();
		Assert.Equal(other.HandLeft.position, animator.GetIKPosition(AvatarIKGoal.LeftHand));
	}

	[Fact]
	public void DriverPosesClamped_ForceUpdateBeforeStart()
	{
		// Pose values are expected clamped to 0 through 0.999, so 1.5 becomes 0.999 and -0.2
		// becomes 0; ForceUpdate works before the rig's first frame.
		var rig = Driver(r => { r.BendBody = 1.5f; r.SpreadLegLeft = -0.2f; r.SpreadLegRight = 0.999f; });
		rig.ForceUpdate();
		var animator = rig.GetComponent<Animator>();
		Assert.Equal(0.999f, animator.GetCurrentAnimatorStateInfo(1).normalizedTime);
		Assert.Equal(0f, animator.GetCurrentAnimatorStateInfo(2).normalizedTime);
		Assert.Equal(0.999f, animator.GetCurrentAnimatorStateInfo(3).normalizedTime);
		Assert.Equal(rig.Targets.FootRight.position, animator.GetIKPosition(AvatarIKGoal.RightFoot));
	}

	[Fact]
	public void SelectiveToneOffRemovesItself()
	{
		Car();
		var area = new GameObject("Area").AddComponent<sToneArea>();
		var tone = new GameObject("Tone").AddComponent<sToneControl>();
		Transform mesh = tone.myMesh = Part<MeshRenderer>(tone.gameObject, "mesh").transform;
		// Without sTone set, as Job16 sets it, the area, the tone control and its mesh are
		// destroyed within 0.1 s.
		Run(0.1f);
		Assert.True(tone == null && mesh == null && area == null);
	}

	[Fact]
	public void ThrottleCapShiftingGearTriggersLightModeWrap()
	{
		Host.DeviceType = UnityEngine.DeviceType.Desktop;
		Car();
		Frame();
		com.StartEngine();
		Phys(3, 1);
		Key(KeyCode.UpArrow, true);
		// 1.1 s of up arrow is past the 0.5 s ramp, so throttle is full.
		Run(1.1f);
		Assert.Equal(10000, In(Throttle));
		// While Phys(13, 1) marks a shift, the gear trigger waits and throttle drops to 0. Once
		// the mark is cleared, the trigger reaches index 7 and is reset.
		Phys(13, 1);
		input.triggerGearUp = true;
		Run(0.26f);
		Assert.True(In(Throttle) == 0 && In(7) == 0); // let go while shifting
		Phys(13, 0);
		Frame();
		Assert.True(In(7) == 1 && !input.triggerGearUp);
		Tap(KeyCode.I); // engine off: no throttle allowed
		Assert.Equal(-1, In(9));
		Run(0.6f);
		Assert.Equal(0, In(Throttle));
		// Six taps of Tab run index 6 through 1 to 5 and back to 0.
		for (int i = 1; i <= 6; i++)
		{
			Tap(KeyCode.Tab);
			Assert.Equal(i % 6, In(6));
		}
	}

	[Fact]
	public void ForcedBrakeAddsToThePedalAndEndsWithTheForce()
	{
		Host.DeviceType = UnityEngine.DeviceType.Desktop;
		Car();
		Frame();
		com.forceBrake = 0.3f;
		Run(0.2f);
		Assert.Equal(8000, In(Brake)); // with the park brake's 5000
		com.forceBrake = 0f;
		Frame();
		Assert.Equal(5000, In(Brake));
	}

	[Fact]
	public void EngineWithoutStartSoundRunsAndStopsAgain()
	{
		Car(go => go.GetComponent<VehicleSound>().StartEngine.enabled = false);
		com.StartEngine();
		Phys(3, 1);
		// With no start sound, the engine runs and the brake is freed within 0.1 s; a second
		// StartEngine turns it off.
		Run(0.1f);
		Assert.True(com.Data.IsRunning && In(Brake) == 0);
		com.StartEngine();
		Assert.Equal(-1, In(9));
	}

	[Fact]
	public void StallIgnoredInIgnitionTime_ForceStall_MissionDone()
	{
		Car();
		Phys(2, 1);
		Frame();
		Assert.Null(Object.FindObjectOfType<VehicleStarterButton>()); // key still off
		com.StartEngine();
		Phys(3, 1);
		// A stall signalled within 4 s of the start is ignored. At 3.9 s the engine runs with no
		// starter button; at 4.1 s it has stalled.
		Run(3.9f);
		Assert.Equal(1, In(9));
		Assert.Null(Object.FindObjectOfType<VehicleStarterButton>());
		Run(0.2f);
		Assert.Equal(-1, In(9));
		Assert.Equal(new Vector3(0f, 0.085f, -0.2f), com.rigidbody.velocity);
		Object.Destroy(Object.FindObjectOfType<VehicleStarterButton>().gameObject);
		Phys(2, 0);
		// With missionDone, a forced stall still stops the engine and clears forceStall, but no
		// starter button appears.
		gpc.missionDone = true;
		com.StartEngine();
		Run(4.1f);
		com.forceStall = true;
		Frame();
		Assert.True(In(9) == -1 && !com.forceStall);
		Assert.Null(Object.FindObjectOfType<VehicleStarterButton>());
	}

	[Fact]
	public void BlinkerCycleWithSounds()
	{
		Car();
		Frame();
		com.BlinkMode = BlinkModes.Left;
		Assert.True(sound.Blinker.On.source.isPlaying);
		// The on sound plays for 0.3 s, then the tick loops; after a further 1.26 s the swapper is
		// expected true, with only the left light lit.
		Run(0.32f);
		Assert.True(sound.Blinker.Tick.source.isPlaying && sound.Blinker.Tick.source.loop && !sound.Blinker.On.source.isPlaying && !com.BlinkerSwapper);
		Run(1.26f);
		Assert.True(com.BlinkerSwapper && lights.Blinker.Left.renderer.enabled && !lights.Blinker.Right.stateCurrent);
		com.BlinkMode = BlinkModes.Hazard;
		Frame();
		// Hazard lights the right side as well. 1.1 s later the swapper has flipped back, and Off
		// stops the tick and the lights.
		Assert.True(lights.Blinker.Right.stateCurrent);
		Run(1.1f);
		Assert.False(com.BlinkerSwapper);
		com.BlinkMode = BlinkModes.Off;
		Frame();
		Assert.False(sound.Blinker.Tick.source.isPlaying || lights.Blinker.Right.stateCurrent);
	}

	[Fact]
	public void ChassisHitsAlarmObstacleImmunity()
	{
		var car = Car();
		var chassis = Part<BoxCollider>(car, "chassis");
		chassis.tag = "ChassisTag";
		var other = Targets();
		Frame();
		// A hit from a non-chassis collider, or a chassis hit on the layer 8 wall, causes no
		// immunity, damage or alarm.
		car.SendMessage("OnCollisionEnter", Hit(wheels[0].gameObject.AddComponent<BoxCollider>(), other[0]));
		car.SendMessage("OnCollisionEnter", Hit(chassis, other[2]));
		Assert.False(com.immun || com.damage || Of<NpcStatic>(other[0]).down);
		// A chassis hit on the parked car gives immunity, damage and contact and starts its alarm.
		// Immunity is gone by 0.4 s; an obstacle hit marks the obstacle hitted and grants immunity
		// again.
		car.SendMessage("OnCollisionEnter", Hit(chassis, other[0]));
		Assert.True(com.immun && com.damage && com.Data.Contact && Of<NpcStatic>(other[0]).AlarmLoop.isPlaying);
		Run(0.4f);
		Assert.False(com.immun);
		car.SendMessage("OnCollisionEnter", Hit(chassis, other[1]));
		Assert.True(Of<ObstacleControl>(other[1]).hitted && com.immun);
	}

	[Fact]
	public void TrailerHitsAlarmObstacleContactSound()
	{
		Car();
		var trailer = Trailer();
		var other = Targets();
		var wheel = Part<BoxCollider>(trailer.gameObject, "wheel");
		wheel.tag = "WheelTag";
		Frame();
		// A WheelTag collider hit is ignored; a hit from the trailer's hull sets off the parked
		// car and plays the contact sound at half volume.
		trailer.SendMessage("OnCollisionEnter", Hit(wheel, other[0]));
		Assert.False(trailer.SfxContact.isPlaying || Of<NpcStatic>(other[0]).down);
		var hull = trailer.gameObject.AddComponent<BoxCollider>();
		trailer.SendMessage("OnCollisionEnter", Hit(hull, other[0]));
		Assert.True(Of<NpcStatic>(other[0]).down && trailer.SfxContact.isPlaying);
		Assert.Equal(0.5f, trailer.SfxContact.volume, 3);
		trailer.SendMessage("OnCollisionEnter", Hit(hull, other[1]));
		Assert.True(Of<ObstacleControl>(other[1]).hitted);
	}

	[Theory]
	[InlineData(QualityStage.Low)]
	[InlineData(QualityStage.Medium)]
	[InlineData(QualityStage.High)]
	public void QualityLevels(QualityStage quality)
	{
		gSys.Settings.Quality = quality;
		var lo = new Mesh();
		var paint = new Texture2D(4, 4);
		Renderer part = null;
		var car = Car(go =>
		{
			go.AddComponent<VehicleExhaust>();
			go.transform.Find("Body").renderer.sharedMaterial.SetTexture("_MainTex", paint);
			var c = go.GetComponent<VehicleCOM>();
			c.QualityAffectedParts = new[] { part = Part<MeshRenderer>(go, "mirror") };
			c.WheelLod.ModelLeftLo = c.WheelLod.ModelRightLo = lo;
			c.WheelLod.ModelLeftHi = c.WheelLod.ModelRightHi = new Mesh();
		});
		Frame();
		bool low = quality == QualityStage.Low, high = quality == QualityStage.High;
		// Low keeps no volumeFx clone and no exhaust; the other stages expect the clone 1.545 up
		// and keep the exhaust.
		Transform fx = car.transform.Find("volumeFx(Clone)");
		Assert.Equal(low ? 0f : 1.545f, fx ? fx.localPosition.y : 0f, 3);
		Assert.Equal(!low, car.GetComponent<VehicleExhaust>() != null);
		// Below High, the body gets a material named _lowChassisMat that keeps the paint texture,
		// and the quality-affected parts share it; High keeps the paint material and leaves those
		// parts without one.
		Material body = car.transform.Find("Body").renderer.sharedMaterial;
		Assert.True(com.CarMaterial == body && body.GetTexture("_MainTex") == paint);
		Assert.Equal(high ? "paint" : "_lowChassisMat", body.name);
		Assert.Equal(high ? null : body, part.sharedMaterial);
		// Only Low puts the low wheel mesh on the models and turns the wheel LOD off.
		foreach (var w in wheels)
		{
			Assert.Equal(high ? "rim" : "_lowWheelMat", w.renderer.sharedMaterial.name);
			Assert.Equal(low ? lo : null, w.mesh);
		}
		Assert.Equal(!low, com.WheelLod.isUsable);
	}

	[Fact]
	public void WheelLodByCameraYaw()
	{
		gSys.Settings.Quality = QualityStage.High;
		Mesh leftHi = new Mesh(), rightHi = new Mesh(), lo = new Mesh();
		Renderer caliper = null;
		Car(go =>
		{
			var lod = go.GetComponent<VehicleCOM>().WheelLod;
			lod.ModelLeftLo = lod.ModelRightLo = lo;
			lod.ModelLeftHi = leftHi; lod.ModelRightHi = rightHi;
			lod.MaterialLo = Mat("lo"); lod.MaterialHi = Mat("hi");
			lod.Calipers = new[] { caliper = Part<MeshRenderer>(go, "caliper") };
		});
		Frame();
		// The high wheel meshes and material are expected at yaw 90 and -60, the low ones at 175
		// and 12; wheels 2 and 1 take the left and right high meshes.
		foreach (float yaw in new[] { 90f, 175f, -60f, 12f })
		{
			cam.yawAngle = yaw;
			Frame();
			bool hi = yaw == 90f || yaw == -60f;
			Assert.Same(hi ? leftHi : lo, wheels[2].mesh);
			Assert.Same(hi ? rightHi : lo, wheels[1].mesh);
			Assert.Equal(hi ? "hi" : "lo", wheels[0].renderer.sharedMaterial.name);
			Assert.Equal(hi ? "hi" : "lo", caliper.sharedMaterial.name);
		}
		// The top view uses the low mesh even at a yaw of 90.
		cam.yawAngle = 90f;
		cam.ViewMode = ViewModes.Top;
		Frame();
		Assert.Same(lo, wheels[0].mesh);
	}

	[Fact]
	public void StuckAfterThreeSecondsOrBelowMinus2()
	{
		Car();
		Frame();
		Grounded(true);
		// One wheel off the ground for 3 s sets Stucking; all wheels grounded clears it at once,
		// and dropping below y -2 sets it in one frame.
		vp.wheelState[3].grounded = false;
		Run(2.9f);
		Assert.False(com.Stucking);
		Run(0.2f);
		Assert.True(com.Stucking);
		Grounded(true);
		Frame();
		Assert.False(com.Stucking);
		com.transform.position = new Vector3(0f, -2.1f, 0f);
		Frame();
		Assert.True(com.Stucking);
		Reset();
		// A Moto is expected not to count as stuck after 3.5 s.
		Car(go => go.GetComponent<VehicleCOM>().Type = CarName.Moto);
		Run(3.5f);
		Assert.False(com.Stucking);
	}

	[Fact]
	public void TcCapableAndCameraCorrection()
	{
		Car(go => go.AddComponent<VehicleCameraSetup>());
		Frame();
		// MakeTCCapable switches the gearbox to manual without auto shift or park, and sets input
		// index 5 to 1.
		com.MakeTCCapable();
		Assert.Equal(VehiclePhysics.Gearbox.Type.Manual, vp.gearbox.type);
		Assert.False(vp.gearbox.autoShift || vp.gearbox.allowParkInManual);
		Assert.Equal(1, In(5));
		cam.yawAngle = 120f;
		// Correction over 1 s brings yaw 120 to about half at 0.5 s and to 0 by 1.02 s.
		com.startCamCorrection(1f);
		Run(0.5f);
		Assert.InRange(cam.yawAngle, 55f, 62f);
		Run(0.52f);
		Assert.Equal(0f, cam.yawAngle);
	}

	[Fact]
	public void TouchArrowsFlippedSized_Tilt()
	{
		// Steering 2 uses arrow buttons; FlipControls moves the gas to the left side, and
		// ControlButtonSize 2 makes 197 px buttons.
		gSys.Settings.Steering = 2;
		gSys.Settings.FlipControls = true;
		gSys.Settings.ControlButtonSize = 2;
		Car();
		Frame();
		var keys = input.mKeys;
		Assert.Equal(new Rect(29.5f, 225.5f, 197f, 197f), keys.Gas.pixelInset); // flipped to the left
		Assert.Equal(new Rect(861.5f, 81.5f, 197f, 197f), keys.Left.pixelInset);
		Touch(keys.Left.pixelInset.center, TouchPhase.Stationary);
		// Holding the left arrow reaches full left steer in 0.5 s; letting go returns steer to 0
		// within 0.2 s.
		Run(0.5f);
		Assert.Equal(-10000, In(Steer));
		Touches.Clear();
		Run(0.2f);
		Assert.Equal(0, In(Steer));
		Reset();
		gSys.Settings.Steering = 1;
		Car();
		Acceleration = new Vector3(0.4f, 0f, 0f);
		Run(0.5f);
		Assert.InRange(In(Steer), 6320, 6330); // 0.4^1.5 x2.5
		// A tilt of 0.02 gives no steer, where 0.02^1.5 * 2.5 would give about 70.
		Acceleration = new Vector3(-0.02f, 0f, 0f);
		Run(0.5f);
		Assert.Equal(0, In(Steer));
	}
}
