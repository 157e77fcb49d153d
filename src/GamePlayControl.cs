using UnityEngine;
using System.Collections.Generic;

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
				Hitch.text = percent + "%";
			}
		}
	}

	private class HudElement
	{
		public Transform element;
		public Vector3 inside, outside;
	}

	[HideInInspector] public bool missionDone = false;
	[HideInInspector] public bool TrailerLost = false;
	[HideInInspector] public Transform pTrans;
	[HideInInspector] public VehicleCOM pInfo;
	public InfoDisplay InfoUi = new InfoDisplay();

	private List<HudElement> hudElements = new List<HudElement>();

	void Start ()
	{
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

	// keep a HUD element, placed inside while shown, outside while hidden
	public void HudElementAdd(Transform element, Vector3 inside, Vector3 outside, bool show)
	{
		hudElements.Add(new HudElement() { element = element, inside = inside, outside = outside });
		element.position = show ? inside : outside;
	}
}
