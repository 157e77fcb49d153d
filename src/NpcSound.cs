/*
 * Sets the engine, rolling and brake audio each frame from NpcEngine's speed, brake input and
 * derived rpm, and plays the startup, shutdown and horn clips through coroutines. startupEngine
 * moves engineState from Off through Start to Run, and shutdownEngine moves it from Run through
 * Stop to Off. Either call is ignored unless the state matches. Both sequences also set
 * NpcFx.forceOff when that component exists. fadeIn counts down from 1 to 0 and is subtracted from
 * the volumes, so the sounds ramp up over the first second.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (NpcEngine))]
public class NpcSound : MonoBehaviour
{
	public enum EngineState { Undefined, Start, Run, Stop, Off }
	
	[System.Serializable]
	public class NpcCarAudio
	{
		public AudioSource source;
		
		public Range PitchRange;
		
		public float volume = 1f;
		public float pitch = 1f;
		
		/// <summary>
		/// Lower and upper bounds for the rolling volume; x is the minimum and y the maximum.
		/// </summary>
		public Vector2 VolumeRange = new Vector2 (0.3f, 1f);
	}
	
	public NpcCarAudio Engine;
	public AnimationCurve EngineVolume;
	
	public NpcCarAudio Rolling;
	public AnimationCurve RollingPitch;
	public NpcCarAudio Brake;
	
	public NpcCarAudio Horn;
	
	public EngineState engineState = EngineState.Undefined;
	public NpcCarAudio Startup, Shutdown;
	
	private float kmh;
	private float fadeIn = 1f;
	
	NpcEngine cc;
	NpcFx fx;
	
	private void Start ()
	{
		cc = GetComponent<NpcEngine> ();
		
		fx = GetComponent<NpcFx> () ? GetComponent<NpcFx> () : null;
		
		Engine.source.Play ();
		Rolling.source.Play ();
		
		// Only Undefined unmutes everything here; any other starting state keeps the mute settings
		// from the inspector.
		if (engineState == EngineState.Undefined)
		{
			Engine.source.mute =
				Horn.source.mute =
				Brake.source.mute =
				Rolling.source.mute = false;
		}
	}
	
	private void Update ()
	{
		kmh = cc.Kmh;
		
		// startup
		if (fadeIn > 0f)
		{
			fadeIn -= Time.deltaTime;
		}
		else
		{
			fadeIn = 0.0f;
		}
		
		// engine
		Engine.source.volume = (EngineVolume.Evaluate (kmh) * Engine.volume) - fadeIn;
		// Pitch follows RpmDerived, mapped through cc.RpmRange.Convert01 and then
		// Engine.PitchRange.GetRangeValue.
		Engine.source.pitch = Engine.PitchRange.GetRangeValue (cc.RpmRange.Convert01 (cc.RpmDerived));
		
		// rolling
		Rolling.source.volume = Mathf.Clamp (kmh / 40f, Rolling.VolumeRange.x, Rolling.VolumeRange.y) - fadeIn;
		// The rolling volume above is kmh / 40 kept within VolumeRange; with the default range, 20
		// km/h gives 0.5.
		Rolling.source.pitch = RollingPitch.Evaluate (kmh);
		
		// brake
		if (cc.Brake > .5f)
		{
			if (!Brake.source.isPlaying)
				Brake.source.Play ();
			
			// The speed factor reaches 1 at 20 km/h, and the result is capped at Brake.volume. For
			// example, full brake at 10 km/h gives 0.5.
			Brake.source.volume = Mathf.Clamp (cc.Brake * Mathf.Clamp01 (kmh / 20f), 0f, Brake.volume) - fadeIn;
		}
		else
		{
			if (Brake.source.volume > 0.0f)
			{
				// Volume drops by 2 per second, so it falls from 1 in half a second. The source is
				// stopped on a later frame, once the volume is 0.
				Mathf.Clamp01 (Brake.source.volume -= Time.deltaTime * 2f);
			}
			else if (Brake.source.isPlaying)
			{
				Brake.source.Stop ();
			}
		}
	}
	
	public void soundHorn (float time)
	{
		// Ignored while the horn is already playing; time is in seconds.
		if (!Horn.source.isPlaying)
			StartCoroutine (playHorn (time));
	}
	
	private IEnumerator playHorn (float time)
	{
		Horn.source.Play ();
		yield return new WaitForSeconds (time);
		Horn.source.Stop ();
	}
	
	// start engine
	public void startupEngine ()
	{
		if (engineState == EngineState.Off && Startup.source && !Startup.source.isPlaying)
		{
			StartCoroutine (playStartup ());
		}
	}
	
	private IEnumerator playStartup ()
	{
		Startup.source.volume = Startup.volume;
		Startup.source.pitch = Startup.pitch;
		
		Startup.source.mute = false;
		Startup.source.Play ();
		
		engineState = EngineState.Start;
		
		// Checks once per frame until the clip ends, then unmutes the running sounds and sets Run.
		while (Startup.source.isPlaying)
		{
			yield return new WaitForEndOfFrame ();
		}
		
		if (fx) fx.forceOff = false;
		
		Startup.source.Stop ();
		
		Startup.source.mute = true;
		
		Engine.source.mute =
				Horn.source.mute =
				Brake.source.mute =
				Rolling.source.mute = false;
		
		engineState = EngineState.Run;
	}
	
	public void shutdownEngine ()
	{
		if (engineState == EngineState.Run && Shutdown.source && !Shutdown.source.isPlaying)
		{
			StartCoroutine (playShutdown ());
		}
	}
	
	private IEnumerator playShutdown ()
	{
		Shutdown.source.volume = Shutdown.volume;
		Shutdown.source.pitch = Shutdown.pitch;
		
		Shutdown.source.mute = false;
		Shutdown.source.Play ();
		engineState = EngineState.Stop;
		
		// The lights are forced off at the start of shutdown, while startup clears the flag only
		// after its clip finishes.
		if (fx) fx.forceOff = true;
		
		while (Shutdown.source.isPlaying)
		{
			yield return new WaitForEndOfFrame ();
		}
		
		Shutdown.source.Stop ();
		
		Engine.source.mute = true;
		Shutdown.source.mute = true;
				
		Horn.source.mute =
				Brake.source.mute =
				Rolling.source.mute = true;
		
		engineState = EngineState.Off;
	}
}
