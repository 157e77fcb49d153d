using UnityEngine;

// Glow of a car light
public class wsFlareCar : MonoBehaviour
{
	public bool doEnable
	{
		get { return renderer && renderer.enabled; }
		set
		{
			if (renderer)
			{
				renderer.enabled = value;
			}
		}
	}
}
