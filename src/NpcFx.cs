/*
 * Switches the car's light renderers each frame from the NpcEngine inputs: brake lights follow
 * Brake at a 0.1 threshold and reverse lights follow Reverse. forceOff is set by the sound
 * component during engine shutdown and cleared after startup. While it is set, brake, reverse and
 * headlights are turned off every frame. The indicators run as a coroutine that is restarted
 * whenever BlinkMode differs from the last mode handled.
 */
using UnityEngine;
using System.Collections;
[RequireComponent (typeof (NpcEngine))]
public class NpcFx : MonoBehaviour
{
	public enum BlinkModes { None, Left, Right, Hazard };
	
	public Renderer BlinkerLeft, BlinkerRight,
					BrakeLights, ReverseLights, HeadLights;
	public BlinkModes BlinkMode = BlinkModes.None;
	
	private BlinkModes lastBlinkMode = BlinkModes.None;
	
	private bool blink;
	private bool brake;
	private bool reverse;
	
	[HideInInspector]
	public bool forceOff = false;
	
	NpcEngine e;
	
	private void Start ()
	{
		e = GetComponent<NpcEngine> ();
	}
	
	private void Update ()
	{
		if (!forceOff)
		{
			// brake and reverse mirror the renderer state, so enabled is written only on a
			// transition.
			if (e.Brake >= 0.1f && !brake)
			{
				BrakeLights.enabled = brake = true;
			}
			else if (e.Brake < 0.1f && brake)
			{
				BrakeLights.enabled = brake = false;
			}
			
			if (ReverseLights)
			{
				if (e.Reverse && !reverse)
				{
					ReverseLights.enabled = reverse = true;
				}
				else if (!e.Reverse && reverse)
				{
					ReverseLights.enabled= reverse = false;
				}
			}
		}
		else
		{
			BrakeLights.enabled = brake = false;
			if (ReverseLights) ReverseLights.enabled = reverse = false;
			if (HeadLights) HeadLights.enabled = false;
		}
		
		// Blinker
		if (BlinkMode != lastBlinkMode)
		{
			// Clearing blink and stopping the coroutines ends the previous pattern, and both
			// blinkers are switched off so that neither stays lit.
			blink = false;
			StopAllCoroutines ();
			BlinkerLeft.enabled = BlinkerRight.enabled = false;
			
			switch (BlinkMode)
			{
			case BlinkModes.None:
				blink = false;
				break;
		
			case BlinkModes.Left:
			
				blink = true;
				StartCoroutine (blinkProcess (BlinkerLeft));
				break;
			
			case BlinkModes.Right:
			
				blink = true;
				StartCoroutine (blinkProcess (BlinkerRight));
				break;
			
			case BlinkModes.Hazard:
			
				blink = true;
				StartCoroutine (blinkProcess (null));
				break;
			}
			
			lastBlinkMode = BlinkMode;
		}
	}
	
	public void setHeadlight (bool active)
	{
		if (HeadLights)
		{
			HeadLights.enabled = active;
		}
	}
	
	/// <summary>
	/// A null element means hazard mode, with both blinkers flashing together. Each cycle is 0.4 s
	/// on and 0.4 s off, and blink is rechecked only after the off phase.
	/// </summary>
	private IEnumerator blinkProcess (Renderer element)
	{
		bool hazard = (element == null);
		
		while (blink)
		{
			if (!hazard)
			{
				element.enabled = true;
			
				yield return new WaitForSeconds (.4f);
			
				element.enabled = false;
			
				yield return new WaitForSeconds (.4f);
			}
			else
			{
				BlinkerLeft.enabled = BlinkerRight.enabled = true;
			
				yield return new WaitForSeconds (.4f);
			
				BlinkerLeft.enabled = BlinkerRight.enabled = false;
			
				yield return new WaitForSeconds (.4f);
			}
		}
	}
}
