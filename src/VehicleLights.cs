/*
 * Mirrors the car's state into light renderers every frame. The headlight follows
 * VehicleCOM.switchHeadlight, the brake light VehicleInput.Brake, the blinkers the blink mode
 * gated by BlinkerSwapper, and the reverse light a negative gear. It needs a VehicleCOM on the
 * same object; VehicleInput is optional.
 */
using UnityEngine;

public class VehicleLights : MonoBehaviour
{
	public enum HeadlightModes { Switchable, SwitchableDefaultOn, FixedByAngle }

	[System.Serializable]
	public class LightNode
	{
		public Renderer renderer;
		[HideInInspector] public bool stateCurrent;

		public void Set(bool state)
		{
			// The state is kept even without a renderer.
			stateCurrent = state;
			if (renderer)
			{
				renderer.enabled = state;
			}
		}
	}

	[System.Serializable]
	public class BlinkerNodes
	{
		public LightNode Left = new LightNode();
		public LightNode Right = new LightNode();
	}

	public HeadlightModes HeadlightMode = HeadlightModes.Switchable;
	public LightNode Headlight = new LightNode();
	public LightNode BrakeLight = new LightNode();
	public BlinkerNodes Blinker = new BlinkerNodes();
	public LightNode ReverseLight = new LightNode();

	private VehicleCOM com;
	private VehicleInput input;

	void Start ()
	{
		com = GetComponent<VehicleCOM>();
		input = GetComponent<VehicleInput>();
	}

	void Update ()
	{
		bool blink = com.BlinkerSwapper;
		VehicleInfo.BlinkModes mode = com.BlinkMode;

		Headlight.Set(com.switchHeadlight);
		// Lit above a brake of 0.1; off when there is no VehicleInput.
		BrakeLight.Set(input && input.Brake > 0.1f);
		// Hazard lights both sides; either side lights only while BlinkerSwapper is true.
		Blinker.Left.Set(blink && (mode == VehicleInfo.BlinkModes.Left || mode == VehicleInfo.BlinkModes.Hazard));
		Blinker.Right.Set(blink && (mode == VehicleInfo.BlinkModes.Right || mode == VehicleInfo.BlinkModes.Hazard));
		ReverseLight.Set(com.Data.Gear < 0);
	}
}
