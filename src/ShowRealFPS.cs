/*
 * Counts frames over short wall-clock windows and publishes the resulting rate in the static FPS
 * field, which can optionally be drawn on screen.
 */
using UnityEngine;

public class ShowRealFPS : MonoBehaviour {

	private int perfFrames = 0;
	private float perfNext = 0f;
	public bool DoDisplay = true;
	public int UpdatesPerSecond = 2;
	public int PosX = 10;
	public int PosY = 100;
	/// <summary>
	/// Static, so other code can read the latest rate; it is shared by all instances.
	/// </summary>
	public static float FPS = 1f;

	void Start()
	{
		this.Update();
	}

	void Update()
	{
		// realtimeSinceStartup ignores Time.timeScale, so the rate stays real when the game is
		// slowed or paused.
		float perf_now = Time.realtimeSinceStartup;
		perfFrames++;

		if(perf_now > perfNext) {
			// Scales frames per window to frames per second. With 2 updates per second, 30 frames
			// in a half-second window gives 60.
			FPS = perfFrames * UpdatesPerSecond;
			perfFrames = 0;
			perfNext = perf_now + 1f/UpdatesPerSecond;
		}
	}

	void OnGUI () {
		if(DoDisplay)
			GUI.Label(new Rect(PosX, PosY, 50, 30), FPS+" fps");
	}
}
