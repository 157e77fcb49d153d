/*
 * Drives two scenes through Host frames. First, a TeaserController object is stepped until it sets
 * Host.LoadedLevel. Then a driving level is built by hand: a camera, GamePlayControl, a road
 * collider with three chained waypoints under a TrafficControlCenter, a player car and one NPC
 * car. The 450-frame loop feeds scripted keys and moves the NPC from its own Gas, Brake and Steer
 * at a fixed 0.02 s step. It prints each waypoint change, and a status line every 50 frames. The
 * helpers range, child, axle and wheel build the parts those objects need.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Plays the host: lays out the game's scenes as the engine would load them, plays frames and
// moves the NPC car by its own gas, brake and steer where the physics engine would.
static class Program
{
	static void Main()
	{
		// the first scene
		var teaser = new GameObject("Teaser");
		teaser.AddComponent<TeaserController>();
		// The loop has no frame cap; it ends only when LoadedLevel becomes non-null.
		while (Host.LoadedLevel == null)
		{
			Host.Frame();
		}
		Console.WriteLine("First scene loads level '" + Host.LoadedLevel + "'");

		// a driving level
		Host.DeviceType = DeviceType.Desktop;
		new GameObject("Camera", typeof(Camera), typeof(VehicleCamera));
		new GameObject("GamePlay", typeof(GamePlayControl));
		Material paint = new Material(Shader.Find("Car"));

		// On layer 8, the box's top sits at y 0 and it spans z -50 to 250, which covers the
		// waypoints at z 30, 70 and 110.
		var road = new GameObject("Road") { layer = 8 };
		var roadBox = road.AddComponent<BoxCollider>();
		roadBox.center = new Vector3(0f, -0.5f, 100f);
		roadBox.size = new Vector3(16f, 1f, 300f);
		var waypoints = new List<NpcWaypoint>();
		for (int i = 0; i < 3; i++)
		{
			var wp = new GameObject("wp" + (i + 1)).AddComponent<NpcWaypoint>();
			wp.transform.position = new Vector3(0f, 0f, 30f + 40f * i);
			wp.Vertical = true;
			// Each waypoint is linked both ways with the one before it; wp1 has no LastChainLink
			// and wp3 has no NextChainLink.
			if (i > 0)
			{
				wp.LastChainLink = waypoints[i - 1];
				waypoints[i - 1].NextChainLink = wp;
			}
			waypoints.Add(wp);
		}
		var tccObject = new GameObject("TrafficControlCenter");
		// The object stays inactive while the component is added and Roads is assigned, because
		// Start walks Roads and would fail on a null array.
		tccObject.SetActive(false);
		tccObject.AddComponent<TrafficControlCenter>().Roads = new[] { new TrafficControlCenter.Road { collider = roadBox, Waypoints = waypoints } };
		tccObject.SetActive(true);

		// the player car
		var car = new GameObject("PlayerCar") { tag = "Player" };
		// The car stays inactive while its components are added and configured, so none of them
		// starts before fields such as the start sound's source are set.
		car.SetActive(false);
		car.transform.position = new Vector3(-5f, 0.5f, 0f);
		var vp = car.AddComponent<VPVehicleController>();
		// The front axle is at local z 1.3 and the rear at -1.3, each with wheel models at x -0.8
		// and 0.8.
		vp.axles = new[] { axle(car, 1.3f, paint), axle(car, -1.3f, paint) };
		child(car, "Body", paint);
		var com = car.AddComponent<VehicleCOM>();
		var sound = car.AddComponent<VehicleSound>();
		sound.StartEngine.enabled = true;
		sound.StartEngine.source = car.AddComponent<AudioSource>();
		// This is a one-second mono clip: 44100 samples at 44100 Hz.
		sound.StartEngine.source.clip = AudioClip.Create("start", 44100, 1, 44100, false);
		car.AddComponent<VehicleLights>();
		car.AddComponent<VehicleInput>();
		car.SetActive(true);

		// one NPC car
		var npc = new GameObject("Npc");
		npc.SetActive(false);
		npc.transform.position = new Vector3(0f, 0.5f, 0f);
		var engine = npc.AddComponent<NpcEngine>();
		// This is a linear curve from 35 at 0 to 8 at 120; with this AnimationCurve, 60 evaluates
		// to 21.5.
		engine.EngineStats.SpeedAngle = new AnimationCurve(new Keyframe(0f, 35f), new Keyframe(120f, 8f));
		engine.TorqueAtRpmFirst = engine.TorqueAtRpm = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.6f));
		engine.GearVeloRange = new[] { range(0, 20), range(0, 0), range(0, 20), range(20, 45), range(45, 80), range(80, 200) };
		engine.Wheels.Fl = wheel(npc, -0.8f, 1.3f, paint);
		engine.Wheels.Fr = wheel(npc, 0.8f, 1.3f, paint);
		engine.Wheels.Rl = wheel(npc, -0.8f, -1.3f, paint);
		engine.Wheels.Rr = wheel(npc, 0.8f, -1.3f, paint);
		var fx = npc.AddComponent<NpcFx>();
		fx.BlinkerLeft = child(npc, "blinkerLeft", paint);
		fx.BlinkerRight = child(npc, "blinkerRight", paint);
		fx.BrakeLights = child(npc, "brakeLights", paint);
		var npcSound = npc.AddComponent<NpcSound>();
		foreach (var audio in new[] { npcSound.Engine, npcSound.Rolling, npcSound.Brake, npcSound.Horn })
		{
			audio.source = npc.AddComponent<AudioSource>();
		}
		child(npc, "chassie", paint).gameObject.AddComponent<MeshFilter>();
		child(npc, "navi", null).transform.localPosition = Vector3.up;
		child(npc, "waypoint", null);
		child(npc, "shadow", paint);
		var ai = npc.AddComponent<NpcDefault>();
		npc.SetActive(true);

		// a few seconds of desktop input: the engine key, then the throttle, then the left blinker
		float speed = 0f;
		string lastWaypoint = null;
		for (int f = 1; f <= 450; f++)
		{
			Host.Key(KeyCode.I, f == 1);
			Host.Key(KeyCode.UpArrow, f > 50 && f < 300);
			Host.Key(KeyCode.Alpha1, f == 150);

			// the physics of the NPC car: its own gas and brake speed it up or down, its steer turns it
			speed = Mathf.Max(0f, speed + (engine.Gas * 4f - engine.Brake * 8f) * 0.02f);
			// A Steer of 1 turns the heading by 0.4 degrees per step, which is 20 degrees per
			// second.
			npc.transform.rotation = Quaternion.Euler(0f, npc.transform.eulerAngles.y + engine.Steer * 20f * 0.02f, 0f);
			npc.transform.position += npc.transform.forward * speed * 0.02f;
			// Velocity is written too, so code reading the rigidbody sees the same speed the
			// position moved by.
			npc.rigidbody.velocity = npc.transform.forward * speed;
			Host.Frame();

			// A missing or destroyed WpActive counts as false and prints as none.
			string waypoint = ai.WpActive ? ai.WpActive.name : "none";
			if (waypoint != lastWaypoint)
			{
				Console.WriteLine(string.Format("{0,5:0.00}s {1} heads for waypoint {2}", Time.time, npc.name, waypoint));
				lastWaypoint = waypoint;
			}
			if (f % 50 == 0)
			{
				// Channels 1, 2 and 0 of vIO row 0 are printed as throttle, brake and steer after
				// division by 10000; channel 9 is printed raw.
				Console.WriteLine(string.Format("{0,5:0.00}s player: throttle {1:0.00} brake {2:0.00} steer {3:0.00} key {4} blinker {5} | {6}: waypoint {7} gas {8:0.00} brake {9:0.00} steer {10:0.00} at z {11:0.0}",
					Time.time, com.vIO.Get(0, 1) / 10000f, com.vIO.Get(0, 2) / 10000f, com.vIO.Get(0, 0) / 10000f, com.vIO.Get(0, 9), com.BlinkMode,
					npc.name, waypoint, engine.Gas, engine.Brake, engine.Steer, npc.transform.position.z));
			}
		}
	}

	static Range range(float min, float max)
	{
		return new Range { Min = min, Max = max };
	}

	static Renderer child(GameObject parent, string name, Material material)
	{
		// The child gets a MeshRenderer with the given shared material, which may be null, as for
		// navi and waypoint.
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		var rend = go.AddComponent<MeshRenderer>();
		rend.sharedMaterial = material;
		return rend;
	}

	static VPAxle axle(GameObject car, float z, Material material)
	{
		var result = new VPAxle();
		// side runs -1 then 1, so the left wheel is built first; each model gets a MeshFilter and
		// a separate VPWheelCollider whose wheelTransform points at it.
		for (int side = -1; side <= 1; side += 2)
		{
			Renderer model = child(car, "wheelModel", material);
			model.transform.localPosition = new Vector3(side * 0.8f, 0f, z);
			model.gameObject.AddComponent<MeshFilter>();
			var wheel = new GameObject("wheel").AddComponent<VPWheelCollider>();
			wheel.transform.parent = car.transform;
			wheel.wheelTransform = model.transform;
			if (side < 0)
				result.leftWheel = wheel;
			else
				result.rightWheel = wheel;
		}
		return result;
	}

	static NpcWheel wheel(GameObject npc, float x, float z, Material material)
	{
		// The model child stays at the NPC's origin; only the NpcWheel object is placed at (x, 0,
		// z), and it holds the model in Model.
		Renderer model = child(npc, "wheelModel", material);
		model.gameObject.AddComponent<MeshFilter>();
		var go = new GameObject("wheel");
		go.transform.parent = npc.transform;
		go.transform.localPosition = new Vector3(x, 0f, z);
		var wheel = go.AddComponent<NpcWheel>();
		wheel.Model = model.transform;
		return wheel;
	}
}
