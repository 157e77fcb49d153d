using UnityEngine;

public class WsLogoController : MonoBehaviour
{
	public float DisplayTime = 3.0f;	// seconds
	public bool done = false;
	
	float tStarted;
	
	// Use this for initialization
	void Start ()
	{
		tStarted = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Time.time - tStarted >= DisplayTime)
		{
			done = true;
		}
	}
}
