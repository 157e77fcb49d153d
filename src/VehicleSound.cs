/*
 * Keeps the car's sound slots, each an enabled flag plus an AudioSource. It switches the blinker
 * between its first tick, a looping regular tick and silence.
 */
using UnityEngine;

public class VehicleSound : MonoBehaviour
{
	[System.Serializable]
	public class SoundNode
	{
		public bool enabled;
		public AudioSource source;
	}

	[System.Serializable]
	public class BlinkerSounds
	{
		public SoundNode On = new SoundNode();			// first tick
		public SoundNode Tick = new SoundNode();		// regular tick, looped
		public float LoopGapBeforeTick = 0.1f;
	}

	public SoundNode StartEngine = new SoundNode();
	public SoundNode StopEngine = new SoundNode();
	[Range(0f, 1f)] public float StartBlendFactor = 0.5f;		// part of the start sound until the engine takes over
	public BlinkerSounds Blinker = new BlinkerSounds();
	public SoundNode Brake = new SoundNode();

	// 1: first tick, 0: regular tick, -1: silence
	public void BlinkerPlaySpecificSound(int id)
	{
		// Both blinker sounds are stopped first, so at most one plays afterwards; an id other than
		// 1 or 0, or a disabled slot, leaves silence.
		if (Blinker.On.enabled)
		{
			Blinker.On.source.Stop();
		}
		if (Blinker.Tick.enabled)
		{
			Blinker.Tick.source.Stop();
		}

		if (id == 1 && Blinker.On.enabled)
		{
			Blinker.On.source.Play();
		}
		else if (id == 0 && Blinker.Tick.enabled)
		{
			// Looping is set here only for the regular tick.
			Blinker.Tick.source.loop = true;
			Blinker.Tick.source.Play();
		}
	}
}
