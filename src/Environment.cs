/*
 * Keeps the Dome under this object in X and Z each frame, at height 0 with identity rotation, and
 * removes itself if no Dome is assigned.
 */
using UnityEngine;

public class Environment : MonoBehaviour
{
	public Transform Dome;
	[HideInInspector] public Transform reference;
	
	Vector3 pos;
	Quaternion rot;
	
	// Use this for initialization
	void Start ()
	{
		if(!Dome) 
		{
			Destroy(this);
			enabled = false;
		}
		
		reference = transform;
		rot = Quaternion.identity;
	}
	
	void Update()
	{
		pos = new Vector3(reference.position.x, 0, reference.position.z);
		Dome.position = pos;
		Dome.rotation = rot;
	}
}
