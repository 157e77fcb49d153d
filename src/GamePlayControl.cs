/*
 * Links the gameplay scene to the Player-tagged car. Start caches its transform and VehicleCOM,
 * enables camera turning and drawing, and makes VehicleInput's keys clickable. InfoDisplay writes
 * a percentage to an optional GUIText.
 */
using UnityEngine;

public class GamePlayControl : MonoBehaviour
{
	[System.Serializable]
	public class InfoDisplay
	{
		public GUIText Hitch;

		public void refreshHitch(int percent)
		{
			if (Hitch)
			{
				// For example, 75 gives "75%"; nothing happens without a GUIText.
				Hitch.text = percent + "%";
			}
		}
	}

	[HideInInspector] public bool missionDone = false;
	[HideInInspector] public bool TrailerLost = false;
	[HideInInspector] public Transform pTrans;
	[HideInInspector] public VehicleCOM pInfo;
	public InfoDisplay InfoUi = new InfoDisplay();

	void Start ()
	{
		// The Player is looked up once, at Start; each missing component is skipped on its own.
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player)
		{
			pTrans = player.transform;
			pInfo = player.GetComponent<VehicleCOM>();
			if (pInfo)
			{
				// the player may act from now on
				pInfo.allowCamTurn = true;
				pInfo.allowDraw = true;
			}
			VehicleInput input = player.GetComponent<VehicleInput>();
			if (input)
			{
				input.mKeys.Clickable = true;
			}
		}
	}

	// place a HUD element inside while shown, outside while hidden
	public void HudElementAdd(Transform element, Vector3 inside, Vector3 outside, bool show)
	{
		element.position = show ? inside : outside;
	}
}
