// Stand-in for Vehicle Physics Pro's vehicle controller (not available here): it holds the data bus, the axles
// with their wheels, the gearbox settings and one wheel state per wheel. Nothing is simulated: whoever plays
// the physics sets the vehicle channel of the data bus and the wheel states.
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class VPVehicleController : MonoBehaviour
{
	public VehiclePhysics.DataBus data = new VehiclePhysics.DataBus();
	public VPAxle[] axles = new VPAxle[0];
	public VehiclePhysics.Gearbox.Settings gearbox = new VehiclePhysics.Gearbox.Settings();
	public VPWheelState[] wheelState = new VPWheelState[0];
	public bool disableContactProcessing;

	void Start()
	{
		wheelState = new VPWheelState[axles.Length * 2];
		for (int i = 0; i < wheelState.Length; i++)
			wheelState[i] = new VPWheelState();
	}
}

[System.Serializable]
public class VPAxle
{
	public VPWheelCollider leftWheel;
	public VPWheelCollider rightWheel;
}

public class VPWheelCollider : MonoBehaviour
{
	public Transform wheelTransform;
}

public class VPWheelState
{
	public bool grounded;
	public float suspensionCompression;
	public float combinedTireSlip;
}

// the data bus channels and input indices the scripts name
public static class Channel
{
	public const int Input = 0;
	public const int Vehicle = 1;
}

public static class InputData
{
	public const int Steer = 0;
	public const int Throttle = 1;
	public const int Brake = 2;
	public const int Handbrake = 3;
}
