/*
 * Drives a rigidbody car through four wheel objects on each physics step. It measures speed from
 * the body's local forward velocity, picks a gear from speed bands and looks up torque from
 * curves. It then writes motor, brake and steering values to the wheel colliders and applies an
 * anti-roll force per axle. Gas, Brake, Steer and Reverse are inputs set from outside, and Kmh,
 * RpmDerived and Reverse are read by the light and sound components. The order in FixedUpdate
 * matters: Kmh feeds the gear choice, the gear sets TorqueFac, and TorqueFac becomes the motor
 * torque.
 */
using UnityEngine;

[RequireComponent (typeof (Rigidbody))]
public class NpcEngine : MonoBehaviour
{
	[System.Serializable]
	public class NpcWheels
	{
		public NpcWheel Fl, Fr, Rl, Rr;
		/// <summary>
		/// Multiplies the difference in suspension travel between the left and right wheel of an
		/// axle.
		/// </summary>
		public float AntiRollBar = 5000;
	}
	
	[System.Serializable]
	public class NpcStatsCollection
	{
		public AnimationCurve SpeedAngle;
		
		public float BrakePower = 300f;
		public float SteerSpeed = 3f;
		public float DesteerSpeed = 6f;
		
		public float Torque = 300f;
		
		/// <summary>
		/// Applied as the rigidbody's centre of mass in Start; the negative y places it below the
		/// body origin.
		/// </summary>
		public Vector3 CenterOfMass = new Vector3 (0, -.36f, 0);
	}
	
	public enum Gears { Reverse, Neutral, First, Second, Thrid, Fourth }
	
	// References for Controller
	public NpcWheels Wheels;
	public NpcStatsCollection EngineStats;
	
	// RPM
	[HideInInspector]
	public Range RpmRange = new Range () { Min = 600f, Max = 6000f };
	
	/// <summary>
	/// Used only as an output for the sound component; torque does not read it.
	/// </summary>
	public float RpmDerived;
	
	// Torque
	public float TorqueFac;
	
	public AnimationCurve TorqueAtRpmFirst;
	public AnimationCurve TorqueAtRpm;
	
	// GearStuff
	public Gears Gear = Gears.Neutral;
	/// <summary>
	/// Indexed by the Gears value: 0 is Reverse and 2 through 5 are First through Fourth, so six
	/// entries are needed.
	/// </summary>
	public Range[] GearVeloRange;
	
	[HideInInspector]
	public float Gas, Brake, Steer, Kmh;
	
	// where the derived pedals/angles go
	[HideInInspector]
	public float currentPower, currentBrake, currentSteer, maxSteerAngle;
	
	[HideInInspector]
	public bool Reverse;
	
	// ANTI ROLL
	// checks the wheel suspension then adds the anti roll force to the body.
	private bool wSuspensionState = true;
	
	private void Start ()
	{
		rigidbody.centerOfMass = EngineStats.CenterOfMass;
	}
	
	private void FixedUpdate ()
	{
		// caluc kmh
		Kmh = velo2Kmh ();
		
		doTransmission ();
		wheelOrder ();
		
		antiRollBarCalc ();
	}
	
	/// <summary>
	/// When the two pedals together are below 0.1, a holding brake of 20 is applied. Otherwise the
	/// brake is BrakePower times Brake clamped to 0..1; for example, Brake 0.5 with 300 gives 150.
	/// The steering limit comes from SpeedAngle evaluated at the current km/h.
	/// </summary>
	private void wheelOrder ()
	{
		// at first power
		currentPower = TorqueFac * Gas;
		
		// brake power
		// velocity null 
		currentBrake = (Gas + Brake) < 0.1f ? 20f : EngineStats.BrakePower * Mathf.Clamp01 (Brake);
		
		// steering
		maxSteerAngle = EngineStats.SpeedAngle.Evaluate (Kmh);
		
		// getting to new angle
		if (Mathf.Sign (Steer) >= 0)
		{
			// Moving away from centre toward Steer eases in with a factor of deltaTime times
			// SteerSpeed, while moving back toward centre snaps at once. Mathf.Sign of 0 is 1, so
			// a Steer of 0 takes this branch.
			if (currentSteer < Steer)
				currentSteer = Mathf.Lerp (currentSteer, Steer, Time.deltaTime * EngineStats.SteerSpeed);
			else
				currentSteer = Steer; 
		}
		else
		{
			if (currentSteer > Steer)
				currentSteer = Mathf.Lerp (currentSteer, Steer, Time.deltaTime * EngineStats.SteerSpeed);
			else
				currentSteer = Steer; 
		}
		
		// Only the front colliders receive motor torque.
		Wheels.Fl.wCollider.motorTorque =
			Wheels.Fr.wCollider.motorTorque = currentPower;
		
		// no handbreak atm
		Wheels.Fl.wCollider.brakeTorque =
			Wheels.Fr.wCollider.brakeTorque = currentBrake * 0.35f;
		
		// The rear wheels take 0.75 of the brake value and the front wheels take 0.35.
		Wheels.Rl.wCollider.brakeTorque =
			Wheels.Rr.wCollider.brakeTorque = currentBrake * 0.75f;
		
		// Example: a maxSteerAngle of 30 with currentSteer 0.5 gives 15 degrees.
		Wheels.Fl.wCollider.steerAngle =
			Wheels.Fr.wCollider.steerAngle = maxSteerAngle * Mathf.Clamp (currentSteer, -1f, 1f);
	}
	
	/// <summary>
	/// Reverse overrides everything else. Otherwise Brake above 0.1 or Gas below 0.05 selects
	/// Neutral, and any other case takes the gear whose speed band contains Kmh. Torque is Torque
	/// times a curve value at the speed's position within that gear's band.
	/// </summary>
	private void doTransmission ()
	{
		// no auto atm
		Gear = (Reverse) ? Gears.Reverse : ((Brake > 0.1f) || (Gas < 0.05f)) ? Gears.Neutral : getGear;
		
		switch (Gear)
		{
		case Gears.Reverse:
			// Reverse reads band 0 and negates the torque so the car drives backwards.
			TorqueFac = EngineStats.Torque * TorqueAtRpm.Evaluate (GearVeloRange[0].Convert01 (Kmh)) * -1f; // reverse
			break;
		
		case Gears.Neutral:
			
			TorqueFac = 0.0f; // neutral
			break;
		
		case Gears.First:
			TorqueFac = EngineStats.Torque * TorqueAtRpmFirst.Evaluate (GearVeloRange[2].Convert01 (Kmh));
			break;
		
		default:
			TorqueFac = EngineStats.Torque * TorqueAtRpm.Evaluate (GearVeloRange[(int)Gear].Convert01 (Kmh));
			break;
		}
		
		// Neutral idles at RpmRange.Min, which starts at 600. Other gears map the speed's position
		// in their band onto RpmRange, with Reverse using band 0.
		float wheelDervied = (Gear == Gears.Neutral) ? RpmRange.Min :	// Neutral (range min = idle)
										RpmRange.GetRangeValue (GearVeloRange[(int)Gear].Convert01 (Kmh));
		
		// When stopped with no gas, rpm eases toward 1100. Otherwise a lower target is approached
		// gradually and a higher one is taken at once.
		if (Kmh + Gas < 0.1f)
			RpmDerived = Mathf.Lerp (RpmDerived, 1100f, Time.deltaTime);
		else
		{
			if (wheelDervied < RpmDerived)
				RpmDerived = Mathf.Lerp (RpmDerived, wheelDervied, Time.deltaTime);
			else
				RpmDerived = wheelDervied;
		}
	}
	
	private Gears getGear
	{
		get
		{
			// Checks First through Fourth in order and returns the first band that includes Kmh,
			// so overlapping bands favour the lower gear. When no band matches, the result is
			// Neutral, which gives zero torque.
			for (int i = 2, length = 6; i < length; i++)
			{
				if (GearVeloRange[i].InsideIncl (Kmh))
					return (Gears)i;
			}
			
			return Gears.Neutral;
		}
	}
	
	/// <summary>
	/// Travel is the distance from the wheel centre down to the ground hit, minus the radius,
	/// divided by suspensionDistance. Wheels that are not grounded count as 1. The force is the
	/// left-minus-right travel times AntiRollBar, applied in opposite directions. Example: travel
	/// 0.3 and 0.7 with 5000 gives -2000, so the left wheel gets +2000 along its up axis and the
	/// right wheel gets -2000.
	/// </summary>
	private void antiRollBarCalc ()
	{
		float travelL = 1.0f, travelR = 1.0f;
		float travelFr = 1.0f, travelRr = 1.0f;
		
		// front axle
		if (Wheels.Fl.isGrounded)
			travelL = (-Wheels.Fl.wCollider.transform.InverseTransformPoint (Wheels.Fl.wHit.point).y - Wheels.Fl.wCollider.radius) / Wheels.Fl.wCollider.suspensionDistance;

		if (Wheels.Fr.isGrounded)
			travelR = (-Wheels.Fr.wCollider.transform.InverseTransformPoint (Wheels.Fr.wHit.point).y - Wheels.Fr.wCollider.radius) / Wheels.Fr.wCollider.suspensionDistance;

		float antiRollForceF = (travelL - travelR) * Wheels.AntiRollBar;

		if (Wheels.Fl.isGrounded)
			rigidbody.AddForceAtPosition (Wheels.Fl.wCollider.transform.up * -antiRollForceF, Wheels.Fl.wCollider.transform.position);
		
		if (Wheels.Fr.isGrounded)
			rigidbody.AddForceAtPosition (Wheels.Fr.wCollider.transform.up * antiRollForceF, Wheels.Fr.wCollider.transform.position);

		// rear axle
		if (Wheels.Rl.isGrounded)
			travelFr = (-Wheels.Rl.wCollider.transform.InverseTransformPoint (Wheels.Rl.wHit.point).y - Wheels.Rl.wCollider.radius) / Wheels.Rl.wCollider.suspensionDistance;

		if (Wheels.Rr.isGrounded)
			travelRr = (-Wheels.Rr.wCollider.transform.InverseTransformPoint (Wheels.Rr.wHit.point).y - Wheels.Rr.wCollider.radius) / Wheels.Rr.wCollider.suspensionDistance;

		float antiRollForceR = (travelFr - travelRr) * Wheels.AntiRollBar;

		if (Wheels.Rl.isGrounded)
			rigidbody.AddForceAtPosition (Wheels.Rl.wCollider.transform.up * -antiRollForceR, Wheels.Rl.wCollider.transform.position);

		if (Wheels.Rr.isGrounded)
			rigidbody.AddForceAtPosition (Wheels.Rr.wCollider.transform.up * antiRollForceR, Wheels.Rr.wCollider.transform.position);
	}
	
	/// <summary>
	/// Writes only when the state changes, setting all four wheels and the cached flag together.
	/// </summary>
	public void SwitchWheelSuspension (bool state)
	{
		if (state != wSuspensionState)
		{
			Wheels.Fl.usingSuspension =
				Wheels.Fr.usingSuspension =
				Wheels.Rl.usingSuspension =
				Wheels.Rr.usingSuspension = wSuspensionState = state;
		}
	}
	
	/// <summary>
	/// Takes the absolute local z speed, so reversing also reads as positive. Metres per second
	/// times 3.6 gives km/h; for example, 10 m/s is 36.
	/// </summary>
	private float velo2Kmh ()
	{
		// NOTE: z is heading
		float vz = Mathf.Abs (transform.InverseTransformDirection (rigidbody.velocity).z);
		return vz * 3.6f;
	}
	
	// checking if 6 elements and filling with range
	private void OnDrawGizmosSelected ()
	{
		// When the object is selected in the editor, any length other than six is replaced by six
		// new default ranges, discarding the old entries.
		if (GearVeloRange.Length != 6)
		{
			GearVeloRange = new Range[6];
			
			for (int i = 0, length = 6; i < length; i++)
			{
				GearVeloRange[i] = new Range ();
			}
		}
	}
}
