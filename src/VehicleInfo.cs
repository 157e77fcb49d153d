/*
 * Holds two serializable helpers for vehicle scripts. VehicleSharedData carries run state, speed,
 * rpm, slip ranges and contact data; its Initialize takes the controller's wheel states and
 * averages the wheel models' local positions. WheelLodData.Initialize gathers the axles' wheel
 * MeshFilters into paired left and right lists and sets flags for which mesh, material and caliper
 * swaps are possible; Disable only clears isUsable. Both Initialize methods read the axles'
 * wheelTransform fields.
 */
using UnityEngine;
using System.Collections.Generic;

public static class VehicleInfo
{
	public enum BlinkModes { Off, Left, Right, Hazard }

	public enum AutoShiftModes { Park, Reverse, Drive }

	// Vehicle state shared with input, lights, sound, trailer and traffic
	[System.Serializable]
	public class VehicleSharedData
	{
		[HideInInspector] public bool IsRunning;
		[HideInInspector] public bool IsShifting;
		[HideInInspector] public int Gear;

		[HideInInspector] public bool VeloInReverse;
		[HideInInspector] public float Velo;
		[HideInInspector] public float VeloKmh;

		[HideInInspector] public float Rpm;
		public float RpmIdle = 800f;
		public float RpmMax = 6500f;
		[HideInInspector] public float RpmPosition;
		[HideInInspector] public float RpmPositionAbs;
		[HideInInspector] public float TorqueCurrent;

		[HideInInspector] public bool RegularWheels;
		[HideInInspector] public VPWheelState[] Wheels;
		[HideInInspector] public float SuspensionCombinedFront;
		[HideInInspector] public float SuspensionCombinedRear;
		[HideInInspector] public float SlipFactorCombined;
		public Range SlipRatio = new Range() { Min = 0.5f, Max = 3f };
		public Range SlipBrakeRatio = new Range() { Min = 0.25f, Max = 2f };

		[HideInInspector] public Collider HitCollider;
		[HideInInspector] public PhysicMaterial HitMaterial;
		[HideInInspector] public Vector3 ImpactStrength;
		[HideInInspector] public Vector3 ImpactNormal;
		[HideInInspector] public Vector3 ScrapeStrength;
		[HideInInspector] public Vector3 ScrapeNormal;
		[HideInInspector] public bool Contact;

		// x: forward offset, y: height of the axles' centre, local to the vehicle
		[HideInInspector] public Vector2 CombinedAxlePosition;

		public void Initialize(VPVehicleController vehicle)
		{
			Wheels = vehicle.wheelState;
			// Wheels shares the controller's array; RegularWheels holds only for exactly four
			// entries and is false for null.
			RegularWheels = Wheels != null && Wheels.Length == 4;

			int count = 0;
			Vector3 sum = Vector3.zero;
			foreach (VPAxle axle in vehicle.axles)
			{
				foreach (VPWheelCollider wheel in new VPWheelCollider[] { axle.leftWheel, axle.rightWheel })
				{
					// Null wheels, and wheels without a model, are left out of the average.
					if (wheel && wheel.wheelTransform)
					{
						sum += vehicle.transform.InverseTransformPoint(wheel.wheelTransform.position);
						count++;
					}
				}
			}
			// With no usable wheel, CombinedAxlePosition keeps its earlier value. Example: models
			// at local z 1.3, 1.3, -1.3 and -1.3, all at y 0, give (0, 0); if the rear two sat at
			// y 0.2, y would be 0.1.
			if (count > 0)
			{
				CombinedAxlePosition = new Vector2(sum.z / count, sum.y / count);
			}
		}
	}

	// Wheel mesh and material swap by view, set up from the axles' wheel models
	[System.Serializable]
	public class WheelLodData
	{
		public Mesh ModelLeftLo;
		public Mesh ModelLeftHi;
		public Mesh ModelRightLo;
		public Mesh ModelRightHi;
		public Material MaterialLo;
		public Material MaterialHi;
		public Renderer[] Calipers;

		[HideInInspector] public MeshFilter[] LeftWheels;
		[HideInInspector] public MeshFilter[] RightWheels;
		[HideInInspector] public bool isUsable;
		[HideInInspector] public bool canLodMesh;
		[HideInInspector] public bool canLodMaterial;
		[HideInInspector] public bool hasCaliper;
		[HideInInspector] public int Level;

		public void Initialize(VPAxle[] axles)
		{
			List<MeshFilter> left = new List<MeshFilter>();
			List<MeshFilter> right = new List<MeshFilter>();
			foreach (VPAxle axle in axles)
			{
				MeshFilter l = (axle.leftWheel && axle.leftWheel.wheelTransform) ? axle.leftWheel.wheelTransform.GetComponent<MeshFilter>() : null;
				MeshFilter r = (axle.rightWheel && axle.rightWheel.wheelTransform) ? axle.rightWheel.wheelTransform.GetComponent<MeshFilter>() : null;
				// An axle counts only if both sides have a MeshFilter, so LeftWheels[i] and
				// RightWheels[i] always come from the same axle.
				if (l && r)
				{
					left.Add(l);
					right.Add(r);
				}
			}
			LeftWheels = left.ToArray();
			RightWheels = right.ToArray();

			isUsable = LeftWheels.Length > 0;
			// canLodMesh needs all four meshes and canLodMaterial needs both materials; a single
			// missing one turns off that swap.
			canLodMesh = ModelLeftLo && ModelLeftHi && ModelRightLo && ModelRightHi;
			canLodMaterial = MaterialLo && MaterialHi;
			hasCaliper = Calipers != null && Calipers.Length > 0;
		}

		public void Disable()
		{
			isUsable = false;
		}
	}
}
