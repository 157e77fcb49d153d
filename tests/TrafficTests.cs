/*
 * Scene tests for the traffic system, each building its objects in code. Helpers assemble NPC
 * cars, a road collider whose waypoints the traffic control center holds, the player car, a parked
 * car and a detector. Each is kept inactive while its parts and fields are set and activated last,
 * so its start-up code finds everything wired. A test then sets velocities, positions, keys and
 * axes on the host, advances time with Host.Frame or Host.Run, and checks gas, brake, gear, wheel
 * torques, lights, sounds, the active waypoint and the center's NPC list.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// the traffic: NPC cars on road waypoints, engine, lights, sound, wheels; parked cars; the detector
public class TrafficTests : SceneTest
{
	/// <summary>
	/// Builds a Range from Min a to Max b; used for the gear speed bands, the engine pitch range
	/// and the engage offset.
	/// </summary>
	static Range R(float a, float b) => new Range { Min = a, Max = b };
	/// <summary>
	/// Two-key curve from a at time 0 to b at time t. The assertions read it as a straight line, so
	/// SpeedAngle C(100, 40, 10) is expected to give 31 at 30 km/h.
	/// </summary>
	static AnimationCurve C(float t, float a, float b) => new AnimationCurve(new Keyframe(0, a), new Keyframe(t, b));

	static GameObject Obj(string n, GameObject p, float x = 0, float y = 0, float z = 0)
	{
		var g = new GameObject(n);
		if (p) g.transform.parent = p.transform;
		g.transform.localPosition = new Vector3(x, y, z);
		return g;
	}

	static MeshRenderer Lamp(GameObject p, string n)
	{
		var r = Obj(n, p).AddComponent<MeshRenderer>();
		// Lamps start off, so an enabled renderer in a test means the car's own code turned it on.
		r.enabled = false;
		return r;
	}

	static AudioSource Snd(GameObject p, int ms = 1000)
	{
		var a = Obj("snd", p).AddComponent<AudioSource>();
		// One-channel clip of ms samples at 1000 Hz, so ms is its length in milliseconds; the
		// parked car's quit sound uses 500 for half a second.
		a.clip = AudioClip.Create("clip", ms, 1, 1000, false);
		return a;
	}

	static NpcWheel Wheel(GameObject car, float x, float z)
	{
		// The wheel sits 0.65 up with 0.2 of suspension. With no ground under it, the model is
		// expected half the suspension lower, e.g. 5.55 when the car is at y 5.
		var w = Obj("wheel", car, x, .65f, z);
		w.AddComponent<WheelCollider>().suspensionDistance = .2f;
		var m = Obj("Model", w);
		m.AddComponent<MeshFilter>().mesh = new Mesh();
		m.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		var nw = w.AddComponent<NpcWheel>();
		nw.Model = m.transform;
		return nw;
	}

	// an NPC car as a level holds it
	static NpcDefault Npc(float x, float z, float yaw = 0f, Action<NpcDefault> set = null)
	{
		var go = Obj("NpcCar", null, x, 0, z);
		// The car stays inactive until every component, child and field below exists. set runs
		// just before activation, so a test can change fields such as Setup, ShowDebug or Uniques
		// first.
		go.SetActive(false);
		go.transform.eulerAngles = new Vector3(0, yaw, 0);
		var e = go.AddComponent<NpcEngine>();
		e.EngineStats.SpeedAngle = C(100, 40, 10);
		// The torques expected in the tests fit the speed's fraction of its gear's band fed into
		// the torque curve, times 300. Third gear at 60 km/h is (60 - 45) / 35 = 3/7 of R(45, 80),
		// and 300 * (0.8 - 0.4 * 3/7) = 188.571. At 250 km/h the speed lies above every band and
		// the car is expected in neutral.
		e.GearVeloRange = new[] { R(0, 20), R(0, 0), R(0, 25), R(20, 50), R(45, 80), R(75, 200) };
		e.TorqueAtRpmFirst = C(1, 1, .5f);
		e.TorqueAtRpm = C(1, .8f, .4f);
		e.Wheels.Fl = Wheel(go, -.8f, 1.3f); e.Wheels.Fr = Wheel(go, .8f, 1.3f);
		e.Wheels.Rl = Wheel(go, -.8f, -1.3f); e.Wheels.Rr = Wheel(go, .8f, -1.3f);
		var fx = go.AddComponent<NpcFx>();
		fx.BlinkerLeft = Lamp(go, "bl"); fx.BlinkerRight = Lamp(go, "br");
		fx.BrakeLights = Lamp(go, "brake"); fx.ReverseLights = Lamp(go, "rev"); fx.HeadLights = Lamp(go, "head");
		var s = go.AddComponent<NpcSound>();
		// Each of the six sound nodes gets its own one-second source; only engine, rolling and
		// brake loop.
		foreach (var a in new[] { s.Engine, s.Rolling, s.Brake, s.Horn, s.Startup, s.Shutdown })
			a.source = Snd(go);
		s.Engine.source.loop = s.Rolling.source.loop = s.Brake.source.loop = true;
		s.EngineVolume = C(100, .5f, 1);
		s.RollingPitch = C(100, .8f, 1.6f);
		s.Engine.PitchRange = R(.5f, 2);
		// Children found by name elsewhere: the LOD test swaps the chassie mesh for ChassieLow and
		// expects far wheel models to take the shadow lamp's material.
		Obj("chassie", go).AddComponent<MeshFilter>().mesh = new Mesh();
		Obj("navi", go, 0, .5f, 2);
		Obj("waypoint", go);
		Lamp(go, "shadow").sharedMaterial = new Material((Shader)null);
		var npc = go.AddComponent<NpcDefault>();
		if (set != null) set(npc);
		go.SetActive(true);
		return npc;
	}

	// a road (its box on layer 8, top at y 0, along z) with its waypoints, held by the traffic control center
	static TrafficControlCenter Tcc(params NpcWaypoint[] wps)
	{
		// The road box is 10 by 1 by 400, centred at y -0.5, so its top is at y 0 and it spans z
		// -200 to 200.
		var road = new GameObject("Road", typeof(BoxCollider)) { layer = 8 };
		((BoxCollider)road.collider).size = new Vector3(10, 1, 400);
		road.transform.position = new Vector3(0, -.5f, 0);
		var go = new GameObject("Tcc");
		go.SetActive(false);
		var t = go.AddComponent<TrafficControlCenter>();
		t.Roads = new[] { new TrafficControlCenter.Road { collider = road.collider } };
		t.Roads[0].Waypoints.AddRange(wps);
		go.SetActive(true);
		return t;
	}

	static NpcWaypoint Wp(float x, float z, float yaw = 0f, bool vertical = true)
	{
		// yaw turns the waypoint about y; the search test uses 180 and Vertical false among the
		// waypoints it expects to be rejected.
		var w = Obj("wp", null, x, 0, z).AddComponent<NpcWaypoint>();
		w.transform.eulerAngles = new Vector3(0, yaw, 0);
		w.Vertical = vertical;
		return w;
	}

	static void Chain(params NpcWaypoint[] w)
	{
		// Links each waypoint to the next, both ways; from here the first gets no LastChainLink
		// and the last no NextChainLink.
		for (int i = 1; i < w.Length; i++) { w[i - 1].NextChainLink = w[i]; w[i].LastChainLink = w[i - 1]; }
	}

	// the player's car, standing at z
	static VehicleCOM Player(float z)
	{
		// The camera and game play control exist before the car activates. VehicleCOM is not added
		// here but read back after activation.
		Obj("Camera", null).AddComponent<VehicleCamera>();
		Obj("Game", null).AddComponent<GamePlayControl>();
		var go = Obj("Car", null, 0, 0, z);
		go.SetActive(false);
		go.tag = "Player";
		go.AddComponent<VPVehicleController>().axles = new[] { new VPAxle(), new VPAxle() };
		var body = Obj("Body", go);
		body.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		body.AddComponent<BoxCollider>().tag = "ChassisTag";
		go.AddComponent<VehicleInput>();
		go.SetActive(true);
		return go.GetComponent<VehicleCOM>();
	}

	static NpcEngine Eng(NpcDefault n) => n.GetComponent<NpcEngine>();
	static NpcFx Fx(NpcDefault n) => n.GetComponent<NpcFx>();
	/// <summary>
	/// kmh / 3.6 gives m/s along the car's facing: 72 km/h is 20 m/s.
	/// </summary>
	static void Drive(NpcDefault n, float kmh) => n.rigidbody.velocity = n.transform.forward * (kmh / 3.6f);
	static void At(NpcDefault n, float z) => n.transform.position = new Vector3(n.transform.position.x, 0, z);

	[Fact]
	public void Job18_NpcRegistersTakesTheChainAndDrivesItToItsEnd()
	{
		// w0 lies 10 m behind the car at z 0, w1 lies ahead and 1 m to the right, and w2 ends the
		// chain.
		NpcWaypoint w0 = Wp(0, -10), w1 = Wp(1, 20), w2 = Wp(0, 40);
		Chain(w0, w1, w2);
		w1.KmhLimit = 30; w2.KmhLimit = 60;
		w2.FxOrder = NpcWaypoint.FxOrders.BlinkLeft;
		var tcc = Tcc(w0, w1, w2);
		var npc = Npc(0, 0);
		Drive(npc, 72);
		Host.Frame();
		// One frame is enough for the NPC to register, take its generated name and draw a nonzero
		// speed deviation.
		Assert.Equal(new[] { npc }, tcc.allNpcs);
		Assert.Matches("^Npc_[0-9]{4,5}$", npc.name);
		Assert.NotEqual(0f, npc.Uniques.SpeedDeviation);
		Assert.Same(w1, npc.WpActive);			// the first in front of the chain, whichever was drawn
		Assert.Equal(30f, npc.allowedSpeed);
		Assert.Equal(1f, Eng(npc).Brake);		// 72 km/h at a 30 limit
		Assert.True(Eng(npc).Steer > 0f);		// w1 lies right ahead
		Drive(npc, 36);
		// At z 18 the car is 2 m short of w1, which is expected to count as reaching it.
		At(npc, 18);
		Host.Frame();
		Assert.Same(w2, npc.WpActive);
		// w1's limit was expected bare, but w2's is expected with the NPC's own deviation added;
		// w2's BlinkLeft order becomes the blink mode.
		Assert.Equal(60f + npc.Uniques.SpeedDeviation, npc.allowedSpeed);
		Assert.Equal(1f, Eng(npc).Gas);
		Assert.Equal(NpcFx.BlinkModes.Left, Fx(npc).BlinkMode);
		At(npc, 38);
		Host.Frame();
		// Near w2, the chain's last link, the NPC is expected to hold no active waypoint.
		Assert.Null(npc.WpActive);
	}

	[Fact]
	public void Job19_EngineTurnsSetupKeysIntoGearTorqueSteerAndBrakes()
	{
		Tcc();
		// Setup lets the host's arrow keys and Horizontal axis drive this NPC.
		var npc = Npc(0, 0, 0, n => n.Setup = true);
		NpcEngine e = Eng(npc);
		Drive(npc, 30);
		Host.Key(KeyCode.UpArrow, true);
		Host.Axes["Horizontal"] = 1f;
		Host.Run(.5f);
		Assert.Equal(NpcEngine.Gears.Second, e.Gear);
		Assert.Equal(200f, e.Wheels.Fl.wCollider.motorTorque, 2);		// 300 * TorqueAtRpm(1/3)
		// Only the front wheels get motor torque.
		Assert.Equal(0f, e.Wheels.Rl.wCollider.motorTorque);
		Assert.Equal(2400f, e.RpmDerived, 1);
		Assert.InRange(e.currentSteer, .5f, .95f);						// smoothed toward the key's 1
		Assert.Equal(31f * e.currentSteer, e.Wheels.Fr.wCollider.steerAngle, 3);	// SpeedAngle at 30 km/h
		Host.Key(KeyCode.UpArrow, false);
		Host.Key(KeyCode.DownArrow, true);
		Host.Run(.5f);
		Assert.Equal(NpcEngine.Gears.Neutral, e.Gear);
		Assert.Equal(0f, e.Wheels.Fl.wCollider.motorTorque);
		// Brake torque is split by axle from the same 300 * 0.48 = 144: 0.35 of it on the front
		// wheels and 0.75 on the rear.
		Assert.Equal(300f * .48f * .35f, e.Wheels.Fl.wCollider.brakeTorque, 2);
		Assert.Equal(300f * .48f * .75f, e.Wheels.Rr.wCollider.brakeTorque, 2);
	}

	[Fact]
	public void Job20_LightsShowTheBrakeAndBlinkTheWaypointsOrder()
	{
		var w = Wp(0, 40);
		w.KmhLimit = 30;
		w.FxOrder = NpcWaypoint.FxOrders.BlinkRight;
		Tcc(w);
		var npc = Npc(0, 0);
		NpcFx fx = Fx(npc);
		Drive(npc, 72);
		Host.Run(.1f);
		// At 72 km/h against a 30 limit the NPC brakes, so its brake lights are on.
		Assert.True(fx.BrakeLights.enabled);
		Assert.True(fx.BlinkerRight.enabled);
		Assert.False(fx.BlinkerLeft.enabled);
		// The blinker toggles: it is off 0.5 s in and on again at 0.9 s.
		Host.Run(.4f);
		Assert.False(fx.BlinkerRight.enabled);
		Host.Run(.4f);
		Assert.True(fx.BlinkerRight.enabled);
		Drive(npc, 20);
		Host.Run(.1f);
		Assert.False(fx.BrakeLights.enabled);
		fx.BlinkMode = NpcFx.BlinkModes.Left;		// straight from right to left
		Host.Run(.1f);
		Assert.True(fx.BlinkerLeft.enabled && !fx.BlinkerRight.enabled);
	}

	[Fact]
	public void Job21_SoundFadesInFollowsSpeedAndRpmAndBrakes()
	{
		var w = Wp(0, 100);
		Tcc(w);
		var npc = Npc(0, 0);
		NpcSound s = npc.GetComponent<NpcSound>();
		Drive(npc, 36);
		// EngineVolume at 36 km/h is 0.5 + 0.5 * 0.36 = 0.68. Half a second in, the fade-in still
		// takes 0.5 off it; by 1.1 s the fade-in is over.
		Host.Run(.5f);
		Assert.Equal(.68f - .5f, s.Engine.source.volume, 3);				// EngineVolume(36) less the fade-in left
		Host.Run(.6f);
		Assert.Equal(.68f, s.Engine.source.volume, 3);
		Assert.Equal(1.3f, s.Engine.source.pitch, 3);						// 3480 rpm in second gear
		Assert.Equal(.9f, s.Rolling.source.volume, 3);
		// RollingPitch at 36 km/h is 0.8 + 0.8 * 0.36 = 1.088.
		Assert.Equal(1.088f, s.Rolling.source.pitch, 3);
		w.KmhLimit = 0;
		Host.Run(.1f);
		Assert.True(s.Brake.source.isPlaying);
		Assert.Equal(1f, s.Brake.source.volume);
		// With the limit raised, the brake sound fades to between 0.5 and 0.7 after 0.2 s and has
		// stopped 0.5 s later.
		w.KmhLimit = 50;
		Host.Run(.2f);
		Assert.InRange(s.Brake.source.volume, .5f, .7f);
		Host.Run(.5f);
		Assert.False(s.Brake.source.isPlaying);
	}

	[Fact]
	public void Job22_WheelModelSitsOnTheRoadAndTurnsWithRpmAndSteer()
	{
		Tcc();
		var npc = Npc(0, 0, 0, n => n.Setup = true);
		NpcWheel fl = Eng(npc).Wheels.Fl;
		Host.Axes["Horizontal"] = -1f;
		// 100 rpm is 600 degrees a second, so after 1 s the model's roll is expected at 600
		// degrees, combined with the steer angle.
		fl.wCollider.rpm = 100;
		Host.Run(1f);
		Assert.Equal(new Vector3(-.8f, .5f, 1.3f), fl.Model.position);	// on the road, a radius above it
		Assert.True(fl.wCollider.steerAngle < 0f);
		Assert.True(Quaternion.Angle(Quaternion.Euler(600, fl.wCollider.steerAngle, 0), fl.Model.rotation) < .5f);
		npc.transform.position = new Vector3(0, 5, 0);
		Host.Frame();
		Assert.Equal(new Vector3(-.8f, 5.55f, 1.3f), fl.Model.position);	// no ground: half the suspension down
	}

	static NpcStatic Parked()
	{
		// A parked car 10 m ahead, tagged NpcStatic, with four wheels, hazard and brake lamps, a
		// one-second alarm loop and a half-second quit sound.
		var go = Obj("Parked", null, 0, 0, 10);
		go.SetActive(false);
		go.tag = "NpcStatic";
		go.AddComponent<Rigidbody>();
		Obj("body", go).AddComponent<BoxCollider>();
		var s = go.AddComponent<NpcStatic>();
		s.myWheels = new[] { Wheel(go, -.8f, 1.3f), Wheel(go, .8f, 1.3f), Wheel(go, -.8f, -1.3f), Wheel(go, .8f, -1.3f) };
		s.HazardBlinkerLeft = Lamp(go, "hl"); s.HazardBlinkerRight = Lamp(go, "hr"); s.BrakeLight = Lamp(go, "brake");
		s.AlarmLoop = Snd(go);
		s.AlarmQuit = Snd(go, 500);
		go.SetActive(true);
		return s;
	}

	[Fact]
	public void Job23_ParkedCarStandsBrakedAndSoundsItsAlarmOnceWhenHit()
	{
		NpcStatic s = Parked();
		VehicleCOM p = Player(0);
		Host.Frame();
		// After one frame every wheel is held by 350 of brake torque, and the front pair shares
		// one nonzero steer angle between -23 and 22.
		Assert.All(s.myWheels, w => Assert.Equal(350f, w.wCollider.brakeTorque));
		Assert.InRange(s.myWheels[0].wCollider.steerAngle, -23f, 22f);
		Assert.Equal(s.myWheels[0].wCollider.steerAngle, s.myWheels[1].wCollider.steerAngle);
		Assert.NotEqual(0f, s.myWheels[0].wCollider.steerAngle);
		// These are kept as Component references so the last check can tell whether they were
		// destroyed.
		Component loop = s.AlarmLoop, quit = s.AlarmQuit, lamp = s.BrakeLight;
		var hit = new Collision { contacts = new[] { new ContactPoint { thisCollider = p.transform.Find("Body").collider, otherCollider = s.transform.Find("body").collider } } };
		// The hit goes to the player's car, whose handler is expected to raise the alarm on the
		// parked car its body touched.
		p.SendMessage("OnCollisionEnter", hit);
		Assert.True(s.AlarmLoop.isPlaying && s.AlarmLoop.loop);
		Assert.True(s.HazardBlinkerLeft.enabled && s.HazardBlinkerRight.enabled && !s.BrakeLight.enabled);
		Host.Run(.4f);
		Assert.True(!s.HazardBlinkerLeft.enabled && s.BrakeLight.enabled);
		Host.Run(1f);
		// A second hit 1.4 s after the first does not restart the alarm: by 6.1 s the loop has
		// ended and the quit sound is playing.
		p.SendMessage("OnCollisionEnter", hit);
		Host.Run(4.7f);
		Assert.False(s.AlarmLoop.isPlaying);
		Assert.True(s.AlarmQuit.isPlaying);
		Host.Run(1.5f);
		// 1.5 s later the loop, the quit sound and the brake lamp are expected destroyed; Unity's
		// null check makes a destroyed one false.
		Assert.False(loop || quit || lamp);
		Assert.DoesNotContain(Host.Log, l => l.StartsWith("Error"));
	}

	[Fact]
	public void Job24_DetectorPrintsDirectionHeadingAndDistanceOfNearbyNpcs()
	{
		var go = Obj("Detector", null);
		go.SetActive(false);
		var d = go.AddComponent<NpcDefaultDetector>();
		d.Look = Obj("Look", go).transform;
		// Each entry is name, x, z, heading, seen from the detector at the origin facing +z. a is
		// 12 ahead going the same way, b is 10 to the left heading back, c at (8, 6) is 10 away
		// heading across, and d is 20 behind heading back. e, at 50, is expected to be left out of
		// the line.
		foreach (var n in new[] { "a,0,12,10", "b,-10,0,180", "c,8,6,90", "d,0,-20,200", "e,0,50,0" })
		{
			string[] v = n.Split(',');
			var t = Obj(v[0], null, float.Parse(v[1]), 0, float.Parse(v[2])).transform;
			t.eulerAngles = new Vector3(0, float.Parse(v[3]), 0);
			d.AllNpcs.Add(t);
		}
		go.SetActive(true);
		Host.Frame();
		Assert.Equal("A: InFront & Follow (Dist: 12.00) | B: SideLeft & Contrary (Dist: 10.00) | C: SideRight & Crossing (Dist: 10.00) | D: Behind & Contrary (Dist: 20.00) | ", Host.Log.Last());
	}

	[Fact]
	public void WaypointSearchFiltersOrientationAngleFrontAndLane()
	{
		// Four waypoints on the car's road that the search is expected to reject: one not
		// Vertical, one turned back, one behind the car, and one 3 m to the side at z 30.
		var tcc = Tcc(Wp(0, 20, 0, false), Wp(0, 25, 180), Wp(0, -10), Wp(3, 30));
		var other = new GameObject("Road2", typeof(BoxCollider)) { layer = 8 };
		other.transform.position = new Vector3(100, -.5f, 0);
		// A second road is put first, its box at x 100, away from the car. Its waypoint at (0, 30)
		// is expected to be ignored even though it lies ahead.
		tcc.Roads = new[] { new TrafficControlCenter.Road { collider = other.collider, Waypoints = { Wp(0, 30) } }, tcc.Roads[0] };
		var npc = Npc(0, 0);
		Host.Frame();
		Assert.Null(npc.WpActive);
		Assert.True(npc.shouldFallback);
		var good = Wp(-1, 30);
		tcc.Roads[1].Waypoints.Add(good);
		Host.Frame();
		Assert.Same(good, npc.WpActive);
		Assert.False(npc.shouldFallback);
	}

	[Fact]
	public void RedLightStopsWithoutCountingAsStuckAndDebugTextTellsIt()
	{
		var w = Wp(0, 20);
		w.TrafficLightControlled = true;
		var tcc = Tcc(w);
		var npc = Npc(0, 16, 0, n => n.ShowDebug = true);
		// The NPC waits 12 s at the red light and still brakes and stays registered, whereas the
		// stuck test expects a stuck NPC removed after 10 s.
		Host.Run(12f);
		Assert.Equal(1f, Eng(npc).Brake);
		Assert.Equal(0f, Eng(npc).Gas);
		Assert.Contains(npc, tcc.allNpcs);
		Assert.Contains("TrafficLight: <ImWaiting>", npc.GetComponentInChildren<TextMesh>().text);
		w.isPassable = true;
		Host.Frame();
		Assert.Equal(1f, Eng(npc).Gas);
		Assert.Contains("TrafficLight: <passing>", npc.GetComponentInChildren<TextMesh>().text);
	}

	[Fact]
	public void TurnSlowsAndWaitsUntilACrossingNpcHasPassed()
	{
		NpcWaypoint turn = Wp(0, 20), end = Wp(-20, 30, 270, false);
		Chain(turn, end);
		// turn is a turn point that waits until free, with end as its end point.
		turn.TurnPoint = turn.WaitUntilFree = true;
		turn.FxOrder = NpcWaypoint.FxOrders.BlinkLeft;
		Tcc(turn);
		var other = Npc(10, 25, 270);
		var npc = Npc(0, 5);
		Drive(other, 36);								// 11 m from the turn: there in 1.1 s
		Host.Run(.1f);
		Assert.Same(end, npc.turnEndPoint);
		Assert.Equal(12f, npc.allowedSpeed);			// creeps up to the passing radius
		Drive(other, 7.2f);							// there in 5.6 s
		Host.Frame();
		Assert.Equal(20f, npc.allowedSpeed);			// the turn's speed
	}

	[Fact]
	public void SharpLeftTurnSlowsToAQuarter()
	{
		// Seen from the navi child 2 m ahead of the car, (-20, 10) lies atan(20 / 8) = 68 degrees
		// to the left; a quarter of the 30 limit is expected there.
		var w = Wp(-20, 10);
		w.KmhLimit = 30;
		Tcc(w);
		var npc = Npc(0, 0);
		Drive(npc, 30);
		Host.Frame();
		Assert.Equal(1f, Eng(npc).Brake);				// 30 km/h over the 7.5 allowed at 68 degrees
	}

	[Fact]
	public void KeepsSpacingAndWaitsInAJamUntilTheOneInFrontHasGone()
	{
		Tcc(Wp(0, 100));
		var front = Npc(0, 11);
		// EngageOffset is fixed at 12 m, so the car 11 m ahead is inside it.
		var npc = Npc(0, 0, 0, n => n.Uniques.EngageOffset = R(12, 12));
		Host.Frame();
		Assert.True(npc.FrontMan.Detected);
		Assert.Equal(1f, Eng(npc).Brake);
		Drive(front, 30);
		Host.Frame();
		Assert.Equal(1f, Eng(npc).Brake);				// still waiting: 11 m is within its engage distance
		// At 13 m, beyond the 12 m engage offset, the car drives off.
		At(front, 13);
		Host.Frame();
		Assert.Equal(1f, Eng(npc).Gas);
		Drive(npc, 40);
		Host.Frame();
		Assert.Equal(1f, Eng(npc).Brake);				// 40 km/h closing on one doing 30 at 13 m
		At(front, 39);
		Host.Frame();
		Assert.Equal(0f, Eng(npc).Brake);
	}

	[Fact]
	public void StuckGetsHazardAfter6sAndRemovalAfter10sOverturned3sBelowGroundOrAtRemoveHere()
	{
		var end = Wp(0, 160);
		end.removeHere = true;
		var tcc = Tcc(Wp(-3, 100), Wp(3, 100), end);
		// The player stands 8 m ahead of behindPlayer in its lane, so that NPC's stop is not
		// expected to count as stuck.
		Player(8).transform.position = new Vector3(3, 0, 8);
		NpcDefault stuck = Npc(-3, 0), behindPlayer = Npc(3, 0), atEnd = Npc(0, 150);
		// over is rolled 90 degrees, low sits 3 m under the road, and hitting drives into a wall;
		// atEnd starts 10 m short of the removeHere waypoint.
		NpcDefault over = Npc(100, 0), low = Npc(200, 0), hitting = Npc(300, 0);
		over.transform.eulerAngles = new Vector3(0, 0, 90);
		low.transform.position = new Vector3(200, -3, 0);
		Drive(hitting, 36);
		hitting.SendMessage("OnCollisionEnter", new Collision { contacts = new[] { new ContactPoint { otherCollider = Obj("wall", null, 0, -50).AddComponent<BoxCollider>() } } });
		Host.Run(2.9f);
		// By 2.9 s low and atEnd are gone; over lasts until between 2.9 and 3.1 s.
		Assert.True(over && !low && !atEnd);
		Host.Run(.2f);
		Assert.False(over);
		Host.Run(2.8f);
		// stuck gets hazard between 5.9 and 6.1 s, as does the car that hit the wall.
		Assert.Equal(NpcFx.BlinkModes.None, Fx(stuck).BlinkMode);
		Host.Run(.2f);
		Assert.Equal(NpcFx.BlinkModes.Hazard, Fx(stuck).BlinkMode);
		Assert.Equal(NpcFx.BlinkModes.Hazard, Fx(hitting).BlinkMode);
		Host.Run(4f);
		// By 10.1 s both are removed, leaving behindPlayer as the center's only NPC, with the
		// player as its front man.
		Assert.False(stuck || hitting);
		Assert.Equal(new[] { behindPlayer }, tcc.allNpcs);
		Assert.True(behindPlayer.FrontMan.IsPlayer);
	}

	[Fact]
	public void WithoutMatchingWaypointFallsBackToTheNearestAlongItsWayWithHazard()
	{
		Tcc(Wp(3, -5), Wp(-3, -30), Wp(-2, 2, 180));		// two behind, one against the way
		var npc = Npc(0, 0);
		Host.Frame();
		// No waypoint qualifies, so the first frame switches to fallback with hazard; the second
		// frame shows the fallback speed of 40.
		Assert.True(npc.shouldFallback);
		Assert.Equal(NpcFx.BlinkModes.Hazard, Fx(npc).BlinkMode);
		Host.Frame();
		Assert.Equal(40f, npc.allowedSpeed);
		Assert.True(Eng(npc).Steer > 0f);				// toward the lane of (3,-5)
		Assert.Equal(1f, Eng(npc).Gas);
	}

	[Fact]
	public void WheelsSuspensionAndChassisSwitchLodByThePlayersDistance()
	{
		Tcc(Wp(0, 100));
		Mesh low = new Mesh(), lodWheel = new Mesh();
		var npc = Npc(0, 0, 0, n => { n.ChassieLow = low; Eng(n).Wheels.Fl.LodMesh = lodWheel; });
		MeshFilter ch = npc.transform.Find("chassie").GetComponent<MeshFilter>();
		Mesh orig = ch.mesh;
		NpcWheel fl = Eng(npc).Wheels.Fl;
		Material hi = fl.Model.renderer.sharedMaterial;
		// With the player 60 m behind, the wheels use the LOD mesh and the shadow material and run
		// without suspension, hanging half the suspension down at 0.55; the chassis uses the low
		// mesh.
		VehicleCOM p = Player(-60);
		Host.Run(1.1f);
		Assert.Same(lodWheel, fl.Model.GetComponent<MeshFilter>().mesh);
		Assert.Same(npc.transform.Find("shadow").renderer.sharedMaterial, fl.Model.renderer.sharedMaterial);
		Assert.False(fl.usingSuspension);
		Assert.Equal(.55f, fl.Model.position.y, 3);						// half the suspension down, not on the road
		Assert.Same(low, ch.mesh);
		// At 25 m the high material and the original chassis return but suspension stays off; at
		// 10 m it is on.
		p.transform.position = new Vector3(0, 0, -25);
		Host.Run(1f);
		Assert.Same(hi, fl.Model.renderer.sharedMaterial);
		Assert.False(fl.usingSuspension);
		Assert.Same(orig, ch.mesh);
		p.transform.position = new Vector3(0, 0, -10);
		Host.Run(1f);
		Assert.True(Eng(npc).Wheels.Rr.usingSuspension);
	}

	[Fact]
	public void EngineGearByRangeReverseIdleBrakeAndAntiRoll()
	{
		Tcc();
		// The front-left wheel is set 0.1 lower than the others before activation; this offset
		// produces the anti-roll forces checked below.
		var npc = Npc(0, 0, 0, n => { n.Setup = true; Eng(n).Wheels.Fl.transform.localPosition = new Vector3(-.8f, .55f, 1.3f); });
		NpcEngine e = Eng(npc);
		WheelCollider fl = e.Wheels.Fl.wCollider;
		Host.Key(KeyCode.UpArrow, true);
		Host.Run(.4f);
		npc.rigidbody.Forces.Clear();
		Host.Frame();
		Assert.Equal(2500f, npc.rigidbody.Forces[0].Key.y, 1);			// the lower left wheel pushed up
		Assert.Equal(-2500f, npc.rigidbody.Forces[1].Key.y, 1);
		Assert.Equal(0f, npc.rigidbody.Forces[2].Key.y, 3);
		// Each case is km/h, expected gear and front-left torque. 10 km/h fits 0.4 of R(0, 25),
		// and 300 * TorqueAtRpmFirst(0.4) = 300 * 0.8 = 240.
		foreach (var c in new[] { (10f, NpcEngine.Gears.First, 240f), (60f, NpcEngine.Gears.Thrid, 188.571f), (250f, NpcEngine.Gears.Neutral, 0f) })
		{
			Drive(npc, c.Item1);
			Host.Frame();
			Assert.Equal(c.Item2, e.Gear);
			Assert.Equal(c.Item3, fl.motorTorque, 2);
		}
		Drive(npc, 10);
		e.Reverse = true;
		Host.Frame();
		Assert.Equal(NpcEngine.Gears.Reverse, e.Gear);
		// Reverse at 10 km/h fits half of R(0, 20), and -300 * TorqueAtRpm(0.5) = -300 * 0.6 =
		// -180.
		Assert.Equal(-180f, fl.motorTorque, 2);
		e.Reverse = false;
		Host.Key(KeyCode.UpArrow, false);
		Host.Run(.4f);
		Assert.Equal(NpcEngine.Gears.Neutral, e.Gear);
		Assert.Equal(20f * .35f, fl.brakeTorque, 3);						// idle hold without gas or brake
		Assert.Equal(20f * .75f, e.Wheels.Rl.wCollider.brakeTorque, 3);
	}

	[Fact]
	public void HazardBlinksBothHeadlightAndShutdownDarkensAndMutesStartupRestores()
	{
		Tcc();
		var npc = Npc(0, 0, 0, n => { n.Setup = true; n.GetComponent<NpcSound>().engineState = NpcSound.EngineState.Run; });
		NpcFx fx = Fx(npc);
		NpcSound s = npc.GetComponent<NpcSound>();
		Host.Key(KeyCode.DownArrow, true);
		// Brake, hazard, headlight and reverse together light every lamp after 0.2 s; 0.4 s later
		// both blinkers are off.
		fx.BlinkMode = NpcFx.BlinkModes.Hazard;
		fx.setHeadlight(true);
		Eng(npc).Reverse = true;
		Host.Run(.2f);
		Assert.True(fx.BlinkerLeft.enabled && fx.BlinkerRight.enabled && fx.BrakeLights.enabled && fx.ReverseLights.enabled && fx.HeadLights.enabled);
		Host.Run(.4f);
		Assert.False(fx.BlinkerLeft.enabled || fx.BlinkerRight.enabled);
		s.soundHorn(.5f);
		Assert.True(s.Horn.source.isPlaying);
		s.Startup.volume = .9f; s.Startup.pitch = 1.1f;
		s.Shutdown.volume = .3f; s.Shutdown.pitch = .7f;
		// Shutdown stops the engine at once and plays the shutdown source with the node's volume
		// and pitch. It forces brake, reverse and headlights off; after the one-second clip the
		// state is Off and the other sources are muted.
		s.shutdownEngine();
		Host.Frame();
		Assert.Equal(NpcSound.EngineState.Stop, s.engineState);
		Assert.True(s.Shutdown.source.isPlaying);
		Assert.Equal(new[] { .3f, .7f }, new[] { s.Shutdown.source.volume, s.Shutdown.source.pitch });
		Assert.False(fx.BrakeLights.enabled || fx.ReverseLights.enabled || fx.HeadLights.enabled);
		Host.Run(.5f);
		Assert.False(s.Horn.source.isPlaying);
		Host.Run(.6f);
		Assert.Equal(NpcSound.EngineState.Off, s.engineState);
		Assert.True(s.Engine.source.mute && s.Rolling.source.mute && s.Brake.source.mute && s.Horn.source.mute);
		// Startup moves to Start, then to Run after the one-second clip. Run unmutes engine and
		// rolling, clears forceOff and mutes the startup source.
		s.startupEngine();
		Assert.Equal(NpcSound.EngineState.Start, s.engineState);
		Host.Run(1.1f);
		Assert.Equal(NpcSound.EngineState.Run, s.engineState);
		Assert.False(s.Engine.source.mute || s.Rolling.source.mute || fx.forceOff);
		Assert.True(s.Startup.source.mute);
	}

	[Fact]
	public void ParkedCarOnLowQualityMergesItsWheelsAfter2s()
	{
		PlayerPrefs.SetInt("sys_quality", (int)QualityStage.Low);
		NpcStatic s = Parked();
		NpcWheel w = s.myWheels[2];
		// Just under 2 s nothing is merged. By 2.1 s the wheel components and rigidbody are
		// destroyed and the wheel list is empty; the four wheel meshes remain, each model directly
		// under the car.
		Host.Run(1.9f);
		Assert.True(w && s.rigidbody);
		Host.Run(.2f);
		Assert.False(w || s.rigidbody);
		Assert.Empty(s.myWheels);
		Assert.Equal(4, s.GetComponentsInChildren<MeshFilter>().Length);
		Assert.Same(s.transform, w.Model.parent);
	}
}
