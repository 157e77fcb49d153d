/*
 * Follows the Player-tagged car each LateUpdate. It picks an offset by view mode, turns it by the
 * car's yaw plus yawAngle, and looks at a point 1 unit above the car. A trailer set through
 * SetViewData pulls the default view farther back and higher.
 */
using UnityEngine;

public class VehicleCamera : MonoBehaviour
{
	public enum ViewModes { Default, Top, Near }

	[HideInInspector] public wsFlareCar[] allCarFlares;
	[HideInInspector] public float yawAngle = 0f;
	[HideInInspector] public bool reverse = false;
	[HideInInspector] public float kmh = 0f;
	public ViewModes ViewMode = ViewModes.Default;

	private const float distance = 6f, height = 2.2f;				// behind the car
	private const float trailerDistance = 12f, trailerHeight = 3.5f;	// behind car and trailer
	private const float topDistance = 1f, topHeight = 14f;			// above
	private const float nearDistance = 3.5f, nearHeight = 1.4f;		// close
	private const float lookHeight = 1f;

	private Transform target;
	private Transform trailer;

	public void SetViewData(Transform trailerTransform)
	{
		trailer = trailerTransform;
	}

	void LateUpdate ()
	{
		// The camera searches for the Player every frame until one is found; until then it stays
		// where it is.
		if (!target)
		{
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if (!player)
			{
				return;
			}
			target = player.transform;
		}

		// Keeps yawAngle within -180 to 180; for example, 270 becomes -90.
		yawAngle = Mathf.DeltaAngle(0f, yawAngle);

		Vector3 offset;
		switch (ViewMode)
		{
		case ViewModes.Top:
			offset = new Vector3(0f, topHeight, -topDistance);
			break;
		case ViewModes.Near:
			offset = new Vector3(0f, nearHeight, -nearDistance);
			break;
		default:
			offset = trailer ? new Vector3(0f, trailerHeight, -trailerDistance) : new Vector3(0f, height, -distance);
			break;
		}

		// With yaw 0 and no trailer, the camera sits 6 units behind the car and 2.2 above it.
		transform.position = target.position + Quaternion.Euler(0f, target.eulerAngles.y + yawAngle, 0f) * offset;
		transform.LookAt(target.position + Vector3.up * lookHeight);
	}
}
