using UnityEngine;

public class VehicleExhaust : MonoBehaviour
{
	public Renderer[] Smoke;

	// smoke on while the engine runs
	public void State(bool on)
	{
		foreach (Renderer rend in Smoke)
		{
			rend.enabled = on;
		}
	}
}
