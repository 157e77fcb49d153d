/*
 * Holds the road layout and a registry of NPCs. Start flattens every road's waypoints, road by
 * road and in order, into allWaypoints, and NpcManager adds or removes NPCs.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficControlCenter : MonoBehaviour
{
	[System.Serializable]
	public class Road
	{
		public Collider collider;
		public List<NpcWaypoint> Waypoints = new List<NpcWaypoint> ();
	}
	
	public Road[] Roads;
	
	[HideInInspector]
	public List<NpcDefault> allNpcs = new List<NpcDefault> ();
	[HideInInspector]
	public List<Transform> allWaypoints = new List<Transform> ();
	
	private void Start ()
	{
		foreach (Road road in Roads)
		{
			foreach (NpcWaypoint wp in road.Waypoints)
			{
				allWaypoints.Add (wp.transform);
			}
		}
	}
	
	public void NpcManager (NpcDefault npc, bool add)
	{
		if (add)
		{
			// Adding the same NPC twice keeps one entry; removing an absent NPC does nothing.
			if (!allNpcs.Contains (npc))
				allNpcs.Add (npc);
		}
		else
		{
			allNpcs.Remove (npc);
		}
	}
}
