/*
 * Centres a square GUITexture button. On a mouse release or finished touch over it, the button
 * starts the player's engine if it is stopped, then removes itself.
 */
using UnityEngine;

// On-screen starter, brought after the engine stopped
[RequireComponent(typeof(GUITexture))]
public class VehicleStarterButton : MonoBehaviour
{
	void Start ()
	{
		// The side is 112 scaled by SizeMul and floored: 1.5 gives 168, placed at (556, 276) on a
		// 1280 by 720 screen.
		float size = Mathf.FloorToInt(112 * gSys.Info.SizeMul);
		guiTexture.pixelInset = new Rect((Screen.width - size) * 0.5f, (Screen.height - size) * 0.5f, size, size);
	}

	void Update ()
	{
		bool tapped = Input.GetMouseButtonUp(0) && guiTexture.HitTest(Input.mousePosition);
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if (touch.phase == TouchPhase.Ended && guiTexture.HitTest(touch.position))
			{
				tapped = true;
			}
		}

		if (tapped)
		{
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			// Without a Player-tagged object, any VehicleCOM is used.
			VehicleCOM com = player ? player.GetComponent<VehicleCOM>() : FindObjectOfType<VehicleCOM>();
			if (com && !com.Data.IsRunning)
			{
				com.StartEngine();
			}
			// The button is destroyed on any tap, even when the engine already runs.
			Destroy(gameObject);
		}
	}
}
