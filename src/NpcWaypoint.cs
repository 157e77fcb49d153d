using UnityEngine;

public class NpcWaypoint : MonoBehaviour
{
	public enum FxOrders { None, BlinkLeft, BlinkRight, DisableBlinker };
	
	// chain
	public NpcWaypoint NextChainLink, LastChainLink;
	
	// road runs along world z (else along x)
	public bool Vertical;
	
	public float KmhLimit = 50f;
	public float PassingRadius = 3f;
	public bool driveExact;
	
	// turns
	public bool TurnPoint;
	public bool WaitUntilFree;
	
	// traffic light
	public GameObject AssociatedTrafficLight;
	public bool TrafficLightControlled;
	public bool isPassable;
	
	public FxOrders FxOrder = FxOrders.None;
	public bool removeHere;
}
