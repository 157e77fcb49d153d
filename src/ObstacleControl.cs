/*
 * Latches a hit: beHitted sets hitted, and nothing here clears it.
 */
using UnityEngine;

public class ObstacleControl : MonoBehaviour
{
	[HideInInspector] public bool hitted = false;

	public void beHitted ()
	{
		hitted = true;
	}
}
