/*
 * Turns desktop keys or mobile touches and tilt into target throttle, brake and steer values
 * during Update. In LateUpdate it ramps the public Throttle, Brake and Steer toward those targets
 * at configurable rates, then writes them into the vehicle's vIO input channel as integers scaled
 * by 10000. Start must run first: it links the VehicleCOM, picks desktop or mobile mode, and for
 * mobile builds the on-screen buttons, camera and blinker hit areas, and optionally the steering
 * wheel. Update and LateUpdate share state only through the private target fields and the gear
 * trigger flags, while OnGUI draws the wheel at its current angle.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// RequireComponent ensures the GetComponent&lt;VehicleCOM&gt; call in Start finds a component,
/// because every later method dereferences com.
/// </summary>
[RequireComponent(typeof(VehicleCOM))] 																	// setting needs after unity update
public class VehicleInput :MonoBehaviour
{
	#region Model
	/// <summary>
	/// Ramped outputs. After each LateUpdate, Throttle lies in 0..com.allowedThrottle, Brake in
	/// 0..1 including forced and shift brake, and Steer in -1..1.
	/// </summary>
	public float Throttle;																				// Output
	public float Brake;
	public float Steer;
	public float SteerCorrection;
	
	/// <summary>
	/// Filled by mobileInit with button textures, hit rectangles and wheel state, and read by
	/// mobileControl and OnGUI.
	/// </summary>
	[HideInInspector]	public MobileKeyData mKeys;
	/// <summary>
	/// One-shot requests that transportToVehicle consumes and clears only while the vehicle is not
	/// shifting, so a request made mid-shift waits rather than being dropped.
	/// </summary>
	[HideInInspector]	public bool triggerGearUp;
	[HideInInspector]	public bool triggerGearDown;
	[HideInInspector]	public bool handbrake;
	#endregion

	#region Local Values + constructor
	/// <summary>
	/// Seconds for a full 0-to-1 ramp, because each frame moves by deltaTime divided by this value;
	/// 0.5 gives 2 units per second, about 0.033 per frame at 60 fps.
	/// </summary>
	public float ThrottleTime			= 0.5f;															//30 rpm an Sekunde
	public float ThrottleReleaseTime	= 0.25f;
	public float BrakeTime				= 0.25f;														//gleiche Testwerte wie Gas
	public float BrakeReleaseTime		= 0.1f;
	public float SteerTime				= 0.10f;														//Reaktion in Sekunden
	public float SteerReleaseTime		= 0.10f;														//zentrieren ist schneller
	public float SteerVeloDamp			= .025f;														//dämpft die Lenkgeschwindigkeit
	/// <summary>
	/// Wheel rotation limit in degrees for both directions; it also sets the ends of the
	/// toSteerAngle range, so this many degrees maps to full steer.
	/// </summary>
	public float MaxWheelAngle			= 460f;															//(rechts 360 + 100) Winkel ist für Pi-Rechnung von 0° bis 360°
	/// <summary>
	/// Degrees per second that a released wheel turns back toward zero.
	/// </summary>
	public float DeturnWheelAngle		= 640f;

	private float targetThrottle;
	private float targetBrake;
	private float targetSteer;
	/// <summary>
	/// The part of Brake that came from forceBrake and shiftBrake in the last frame, kept so it can
	/// be taken out before the pedal ramp and added back afterward.
	/// </summary>
	private float addedBrake;																		// forced and shift brake in Brake

	private bool  desktop						= false;
	private bool  blinkLeft						= false;
	private bool  blinkRight					= false;
	private bool  blinkHazard					= false;

	private bool  holdL						=false;				
	private bool  holdR						=false;

	/// <summary>
	/// Drag zone for camera yaw in bottom-left-origin pixels, the same coordinates as mouse and
	/// touch positions.
	/// </summary>
	private Rect  spinTouchArea;

	private VehicleCOM com;
	#endregion

	#region Monobehaviour
	private void Start()
	{
		// link
		com						= GetComponent<VehicleCOM>();
		desktop					= gSys.Info.isDesktop;

		//camera swipe area
		float screenW			= Screen.width;
		float screenH			= Screen.height;
		// Middle quarter of the width, upper half of the height; on 1920x1080 that is x 720..1200
		// and y 540..1080.
		spinTouchArea			= new Rect(screenW/2 - screenW/8 , screenH/2, screenW/4, screenH/2);

		// settings
		mKeys.SteeringMethod	= (MobileSteeringMethod)gSys.Settings.Steering;

		// make
		mobileInit();		

		// Clears axis and button state so keys already held when the vehicle spawns read as
		// released on the first frame.
		Input.ResetInputAxes();
	}

	private void Update()
	{		
		// Only one path runs per frame, and the mobile path does nothing until mKeys.Clickable is
		// set.
		if (desktop)											// desktop Control && singleton possible -> Dont destroy on load -> not working
			desktopControl();

		else if (mKeys.Clickable)								// mobile control
			mobileControl();
	}

	private void LateUpdate()
	{
		// Runs after every Update, so the targets set this frame are already in place when ramping
		// and sending.
		transportToVehicle();
	}
	#endregion Monobehaviour

	#region In to Vehicle
	private void transportToVehicle()
	{
		// The throttle ramps toward its target only while the target is positive and no shift is
		// in progress; otherwise it decays at the release rate, so a gear shift pulls throttle
		// toward zero.
		if (targetThrottle > 0 && !com.Data.IsShifting)		
		{
			if (targetThrottle < Throttle)
			{
				Throttle-= Time.deltaTime/ThrottleReleaseTime;									// Gasrückstellung
				// Stops the downward step at the target instead of overshooting past it.
				if (targetThrottle > Throttle) Throttle = targetThrottle;
			}
			else if (targetThrottle > Throttle)
			{
				Throttle+= Time.deltaTime/ThrottleTime;											// Gaspädal
				if (targetThrottle < Throttle) Throttle = targetThrottle;
			}
		}
		else
		{
			Throttle-= Time.deltaTime/ThrottleReleaseTime;
		}		

		// Removes last frame's forced and shift brake, leaving only the pedal value to ramp; the
		// clamping below adds the current amounts back.
		Brake-= addedBrake;																				// only the pedal ramps
		if (targetBrake > 0)
		{
			if (targetBrake < Brake)
			{
				Brake-= Time.deltaTime/BrakeReleaseTime;
				if (targetBrake > Brake) Brake = targetBrake;
			}

			else if (targetBrake > Brake)
			{
				Brake+= Time.deltaTime/BrakeTime;
				if (targetBrake < Brake) Brake = targetBrake;
			}
		}
		else
		{
			// With no brake target, the pedal falls at the release rate, and the clamp keeps it
			// from going below 0.
			Brake-= Time.deltaTime/BrakeReleaseTime;
		}
		
		float SteerFactor;
		if (targetSteer < Steer)
		{
			// Steering rate is 1 divided by the response time plus speed damping. With SteerTime
			// 0.1, SteerVeloDamp 0.025 and Velo 20, the rate is 1/(0.1+0.5), about 1.67 per
			// second, while at standstill it is 10. The release time applies only when returning
			// to exactly 0 from the other side.
			SteerFactor	= Steer > 0f && targetSteer==0 ? 1/(SteerReleaseTime + SteerVeloDamp * com.Data.Velo)
													   : 1/(SteerTime + SteerVeloDamp * com.Data.Velo);
			
			Steer-=(SteerFactor * Time.deltaTime);											// in Allg Gesetzen denkbar
			// Clamps to the target so a large deltaTime cannot overshoot.
			if (targetSteer > Steer) Steer = targetSteer;
		}		
		else if (targetSteer > Steer)
		{
			SteerFactor	= Steer < 0f && targetSteer==0 ? 1/(SteerReleaseTime + SteerVeloDamp * com.Data.Velo)
													   : 1/(SteerTime + SteerVeloDamp * com.Data.Velo);
			Steer+=(SteerFactor * Time.deltaTime);
			if (targetSteer < Steer) Steer = targetSteer;
		}

		// Value Clamping
		Throttle		= Mathf.Clamp(Throttle, 0f, com.allowedThrottle);
		float pedal		= Mathf.Clamp01 (Brake);
		Brake			= Mathf.Clamp01 (pedal + com.forceBrake + com.shiftBrake);
		addedBrake		= Brake - pedal;
		Steer			= Mathf.Clamp(Steer, -1f, 1f);

		// VIO
      	com.vIO.Set(Channel.Input, InputData.Throttle, (int)(Throttle * 10000));
      	// Values are truncated to integers of ten-thousandths. parkBrake is added only to the sent
      	// brake value, never to Brake itself, so the sent value can exceed 10000.
      	com.vIO.Set(Channel.Input, InputData.Brake, (int)((Brake + com.parkBrake) * 10000));
      	com.vIO.Set(Channel.Input, InputData.Steer, (int)(Steer * 10000));
		com.vIO.Set(Channel.Input, InputData.Handbrake, handbrake ? 10000 : 0);

		// If both triggers are set in the same frame, both writes happen in order (up, then down)
		// and both flags are cleared.
		if (triggerGearUp && !com.Data.IsShifting)
		{
			com.vIO.Set(Channel.Input, 7, 1);
			triggerGearUp = false;
		}

		if (triggerGearDown && !com.Data.IsShifting)
		{
			com.vIO.Set(Channel.Input, 7, -1);
			triggerGearDown = false;
		}
	}
	#endregion

	#region In Clients Control
	/// <summary>
	/// Arrow keys give all-or-nothing throttle and brake targets. Steering uses the Horizontal
	/// axis, so the Input Manager's own smoothing adds to the ramp.
	/// </summary>
	private void desktopControl()
	{
		targetThrottle= Input.GetKey(KeyCode.UpArrow) ?  1f : 0f; 									// KeyPress Desktop
		targetBrake	  = Input.GetKey(KeyCode.DownArrow) ?  1f : 0f;
		targetSteer	  = Input.GetAxis("Horizontal");
		handbrake	  = Input.GetKey(KeyCode.Space);

  		// GetKeyUp fires once on the frame the key is released, so each toggle below happens once
  		// per press.
  		if (Input.GetKeyUp(KeyCode.A))																// gearstuff
			com.AutoShiftMode = VehicleInfo.AutoShiftModes.Drive;

		if (Input.GetKeyUp(KeyCode.Y))
			com.AutoShiftMode = VehicleInfo.AutoShiftModes.Reverse;


		if (Input.GetKeyUp (KeyCode.Alpha4))														// lightstuff
			com.switchHeadlight=!com.switchHeadlight;

		if (Input.GetKeyUp (KeyCode.Tab)) 
		{
			// Cycles input slot 6 upward by one per Tab press; any value of 5 or more becomes -1
			// here and is written as 0.
			int lightmode = com.vIO.Get (Channel.Input, 6);
			lightmode = lightmode < 5 ? lightmode : -1;
			com.vIO.Set (Channel.Input, 6, lightmode+1);
		}


		if (Input.GetKeyUp (KeyCode.I))																// engine
			com.StartEngine();
		
		
		// Each blinker key turns its mode on only from Off and turns any other mode off, so going
		// from Left to Right takes two presses.
		if (Input.GetKeyUp (KeyCode.Alpha1))														// blinkerstuff
			com.BlinkMode = com.BlinkMode==VehicleInfo.BlinkModes.Off ? VehicleInfo.BlinkModes.Left : VehicleInfo.BlinkModes.Off;
		
		if (Input.GetKeyUp (KeyCode.Alpha2)) 
			com.BlinkMode = com.BlinkMode == VehicleInfo.BlinkModes.Off ? VehicleInfo.BlinkModes.Hazard : VehicleInfo.BlinkModes.Off;

		if (Input.GetKeyUp (KeyCode.Alpha3)) 
			com.BlinkMode = com.BlinkMode == VehicleInfo.BlinkModes.Off ? VehicleInfo.BlinkModes.Right : VehicleInfo.BlinkModes.Off;
		



		// Mouse X is scaled by 10 and clamped to ±15 degrees of yaw per frame, and only while the
		// button is held inside spinTouchArea.
		if (Input.GetMouseButton(0) && com.allowCamTurn && spinTouchArea.Contains(Input.mousePosition))		// Camera
			com.vCamera.yawAngle += Mathf.Clamp(Input.GetAxis("Mouse X")*10f, -15f,15f);

		
		if (Input.GetKeyDown(KeyCode.R))												// switch cameras
		{
			// Pressing R while already in Default re-centers yaw to 0, or to 180 when the camera
			// is reversed; from other modes it only switches back, keeping the current yaw.
			if (com.vCamera.ViewMode == VehicleCamera.ViewModes.Default) 
			{
				if (com.vCamera.reverse)	com.vCamera.yawAngle = 180f;
				else 						com.vCamera.yawAngle = 0f;
			}
			com.vCamera.ViewMode = VehicleCamera.ViewModes.Default; 						// Has to be Default
		}

		if (Input.GetKeyDown(KeyCode.T)) 
			com.vCamera.ViewMode = VehicleCamera.ViewModes.Top;
		
		if (Input.GetKeyDown(KeyCode.F)) 
			com.vCamera.ViewMode = VehicleCamera.ViewModes.Near;
	}

	/// <summary>
	/// Rebuilt every mobile frame and shown by debugLineTouchLog.
	/// </summary>
	private string touchLog;
	private void mobileControl()
	{
		touchLog = string.Empty;
		// Throttle and brake targets are set again only by touches found this frame, so lifting a
		// finger drops them at once.
		targetThrottle = targetBrake = 0;															// reset axis

		switch (mKeys.SteeringMethod)																// selected steering method
		{
		case MobileSteeringMethod.Arrows:
			// holdL and holdR still hold last frame's touch results. If neither was held, the
			// steer target snaps to 0; the flags are then cleared for the touch loop to set again.
			if(!holdL && !holdR)																	// return
				targetSteer=0;
			holdL=holdR=false;
			break;

		case MobileSteeringMethod.Tilt:
			float xAccel    =  Input.acceleration.x;
			// Dead zone of ±0.025 around level, with tilt clamped to ±1.
			float tiltOffset = xAccel < -0.025f ? Mathf.Clamp(xAccel, -1, -0.025f) : xAccel > 0.025f ? Mathf.Clamp(xAccel, 0.025f, 1) : 0f;
			float tiltExponential;
			// Raising to the power 1.5 while keeping the sign softens small tilts. A tilt of 0.2
			// gives 0.089 and then 0.224 after the ×2.5 below. Tilts past about 0.54 exceed 1,
			// which the later Steer clamp absorbs.
			tiltExponential = tiltOffset < 0 ? -Mathf.Pow(-tiltOffset, 1.5f) : Mathf.Pow(tiltOffset, 1.5f);
			targetSteer = tiltExponential * 2.5f;
			break;

		// The steer target is the wheel angle mapped through toSteerAngle and negated, because
		// angle grows when the wheel turns left.
		case MobileSteeringMethod.Wheel:

			// deturn
			if (!mKeys.Wheel.held && !Mathf.Approximately(0, mKeys.Wheel.angle))		// deturn wheel += esier atm
			{
				// At 640 degrees per second and 60 fps, the wheel returns about 10.7 degrees per
				// frame, so a full 460 degrees takes about 0.72 s.
				float deTurn = DeturnWheelAngle * Time.deltaTime;
				if(Mathf.Abs(deTurn) > Mathf.Abs(mKeys.Wheel.angle))
				{
					// Snapping to zero then breaking skips the target update, so targetSteer keeps
					// last frame's value for this one frame.
					mKeys.Wheel.angle = 0;
					break;
				}
				else
					if (mKeys.Wheel.angle > 0) mKeys.Wheel.angle -= deTurn;
					else					   mKeys.Wheel.angle += deTurn;
			}

			// target
			targetSteer = mKeys.Wheel.toSteerAngle.ConvertSymMinus1(mKeys.Wheel.angle) * -1;
			break;
		}
		
		// Every touch is tested against every control, so one finger over overlapping areas can
		// trigger several of them.
		for (int i=0,imax=Input.touchCount; i<imax; i++)											// touch iteration
		{
			Touch touch = Input.GetTouch(i);

			switch (mKeys.SteeringMethod)
			{
			case MobileSteeringMethod.Arrows:

				if (touch.phase != TouchPhase.Ended &&
				    mKeys.Left && mKeys.Left.HitTest(touch.position))								// left + angle controlled
				{
					// Each frame a left press moves the target 3 units per second toward -1, so
					// from center it reaches full lock in about 0.33 s.
					targetSteer = Mathf.Max(targetSteer - (Time.deltaTime * 3), -1f);				// consequent pressed, dose not work on android
					holdL=true;
				}

				if(touch.phase != TouchPhase.Ended &&
				   mKeys.Right && mKeys.Right.HitTest(touch.position))								// right angle controlled?
				{
					targetSteer = Mathf.Min(targetSteer + (Time.deltaTime * 3), 1f);				// consequent pressed, dose not work on android?
					holdR=true;
				}
				break;

			case MobileSteeringMethod.Wheel:

				if (touch.phase == TouchPhase.Began)
				{
					// touchArea is in GUI coordinates with the origin at the top left, so the
					// touch's y is flipped before the test.
					bool touchedWheel = mKeys.Wheel.touchArea.Contains(new Vector2(touch.position.x, Screen.height-touch.position.y));
					
					if (touchedWheel)
					{
						// Vector2.Angle is unsigned (0..180) from straight up, so the direction of
						// turn is worked out later from which side of the center the finger is on.
						mKeys.Wheel.tempAngle = Vector2.Angle (Vector2.up, (touch.position - mKeys.Wheel.texCenter));
						mKeys.Wheel.touchId = touch.fingerId;
						mKeys.Wheel.held = true;
					}
				}

				// Only the finger that grabbed the wheel turns it; other touches pass through to
				// the other controls.
				if (mKeys.Wheel.held && touch.fingerId == mKeys.Wheel.touchId)							// is this touch held in steering wheel id=1
				{
					float newAngle = Vector2.Angle (Vector2.up, (touch.position - mKeys.Wheel.texCenter));
					touchLog += "["+touch.fingerId+"] Wheel ";

					// Within 20 px of the center the angle swings wildly, so no rotation is
					// applied there, though tempAngle is still updated.
					if (Vector2.Distance(touch.position, mKeys.Wheel.texCenter) > 20)			// zwischen 20px bis texCenter müssen wir kreis angles beachten
					{
						// On the right half, a growing angle from up means a clockwise drag, so
						// the wheel angle falls. Moving from 30 to 60 degrees subtracts 30, and
						// OnGUI rotates by -angle, so the texture turns 30 degrees clockwise.
						if (touch.position.x > mKeys.Wheel.texCenter.x)
						mKeys.Wheel.angle -= newAngle - mKeys.Wheel.tempAngle;
					else
						mKeys.Wheel.angle += newAngle - mKeys.Wheel.tempAngle;
					}
					
					if(mKeys.Wheel.angle > MaxWheelAngle)
						mKeys.Wheel.angle = MaxWheelAngle;
					else if(mKeys.Wheel.angle < -MaxWheelAngle)
						mKeys.Wheel.angle = -MaxWheelAngle;

					mKeys.Wheel.tempAngle = newAngle;
				}

				// Releasing or cancelling the grabbing finger frees the wheel, which then turns
				// back in the next frames.
				if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && touch.fingerId == mKeys.Wheel.touchId)			// touch finished
				{
					mKeys.Wheel.held = false;
					mKeys.Wheel.touchId = -1;	
				}
				break;
			}



			if (touch.phase != TouchPhase.Ended &&
			    mKeys.Brake && mKeys.Brake.HitTest(touch.position))								// Analog digital brake
			{
				targetBrake = 1;
				touchLog += "["+touch.fingerId+"] Brake ";
			}			
			

			// The first frame a gas touch lands outside Drive only switches mode. Throttle starts
			// on the next frame that still finds the finger there.
			if (touch.phase != TouchPhase.Ended && mKeys.Gas.enabled && 
			    mKeys.Gas.HitTest(touch.position))												// Gas
			{
				if (com.AutoShiftMode != VehicleInfo.AutoShiftModes.Drive) 							// Case 1: Neutral, Brake, Gas. play brake sound?
					com.AutoShiftMode = VehicleInfo.AutoShiftModes.Drive;
				else if (com.AutoShiftMode == VehicleInfo.AutoShiftModes.Drive) 					// Case 2: Hold Gas
					targetThrottle = 1;

				touchLog += "["+touch.fingerId+"] Throttle ";
			}
			else if (touch.phase != TouchPhase.Ended && mKeys.Reverse.enabled && 
				mKeys.Reverse.HitTest(touch.position)) 												// Reverse
			{

				if (com.AutoShiftMode != VehicleInfo.AutoShiftModes.Reverse)						// Case 1: Neutral, Brake, Gas. play brake sound?
					com.AutoShiftMode = VehicleInfo.AutoShiftModes.Reverse;
				
				else if (com.AutoShiftMode == VehicleInfo.AutoShiftModes.Reverse)					// Case 2: Hold Gas
						targetThrottle = 1;
				
					touchLog += "["+touch.fingerId+"] Reverse ";
			}
						
			// Camera buttons react on touch end, like taps. Spinning reacts while the finger is
			// down, and ignores the finger that holds the wheel.
			if (com.allowCamTurn)
			{
				if (touch.phase == TouchPhase.Ended && mKeys.AreaCamTop.Contains(touch.position))
					com.vCamera.ViewMode = VehicleCamera.ViewModes.Top;	

				if (touch.phase == TouchPhase.Ended && mKeys.AreaCamReset.Contains(touch.position))
				{
					if (com.vCamera.ViewMode == VehicleCamera.ViewModes.Default) 
					{
						if (com.vCamera.reverse)	com.vCamera.yawAngle = 180f;
						else 						com.vCamera.yawAngle = 0f;
					}
					com.vCamera.ViewMode = VehicleCamera.ViewModes.Default; 
			   }

				if (touch.phase == TouchPhase.Ended && mKeys.AreaCamNear.Contains(touch.position))
					com.vCamera.ViewMode = VehicleCamera.ViewModes.Near;			

				if (touch.phase != TouchPhase.Ended && spinTouchArea.Contains(touch.position) && touch.fingerId != mKeys.Wheel.touchId)			// camera sping
					com.vCamera.yawAngle += Mathf.Clamp(touch.deltaPosition.x, -15f, 15f);
			}

			// Blinker taps follow the same toggle rule as the desktop keys: on only from Off,
			// otherwise off.
			if (touch.phase == TouchPhase.Ended && mKeys.AreaBlinkLeft.Contains(touch.position))			// blinker
				com.BlinkMode = com.BlinkMode==VehicleInfo.BlinkModes.Off ? VehicleInfo.BlinkModes.Left : VehicleInfo.BlinkModes.Off;
			
			if (touch.phase == TouchPhase.Ended && mKeys.AreaBlinkRight.Contains(touch.position))
				com.BlinkMode = com.BlinkMode == VehicleInfo.BlinkModes.Off ? VehicleInfo.BlinkModes.Right : VehicleInfo.BlinkModes.Off;
			
			if (touch.phase == TouchPhase.Ended && mKeys.AreaBlinkHazard.Contains(touch.position))
				com.BlinkMode = com.BlinkMode == VehicleInfo.BlinkModes.Off ? VehicleInfo.BlinkModes.Hazard : VehicleInfo.BlinkModes.Off;
		}


		// Only the active flasher follows BlinkerSwapper. Any mode change passes through Off,
		// whose default branch hides all three.
		switch(com.BlinkMode)																		// blink state
		{
		case VehicleInfo.BlinkModes.Left: 	mKeys.FlasherLeft.enabled 	= com.BlinkerSwapper;	break;
		case VehicleInfo.BlinkModes.Right: 	mKeys.FlasherRight.enabled	= com.BlinkerSwapper;	break;
		case VehicleInfo.BlinkModes.Hazard:	mKeys.FlasherHazard.enabled	= com.BlinkerSwapper;	break;

		default: mKeys.FlasherHazard.enabled = mKeys.FlasherRight.enabled = mKeys.FlasherLeft.enabled = false; break;
		}
	}
	#endregion

	#region GUIElements
	/// <summary>
	/// Saves GUI.matrix, rotates around the wheel center plus deltaPivot, draws, then restores the
	/// matrix so no other GUI drawing is rotated.
	/// </summary>
	private void OnGUI()
	{
		if (mKeys.SteeringMethod == MobileSteeringMethod.Wheel && com.allowDraw)					// Steering Wheel
		{
			Matrix4x4 tempM = GUI.matrix;
			GUIUtility.RotateAroundPivot(-mKeys.Wheel.angle, 
			                             mKeys.Wheel.placement.center + mKeys.Wheel.deltaPivot);
			GUI.DrawTexture(mKeys.Wheel.placement, mKeys.Wheel.texture);
			GUI.matrix = tempM;																		// reset
		}
	}

	/// <summary>
	/// Builds every mobile control once from Start. Flip mirrors horizontal positions, and each
	/// vector passed as the last argument of buildButton goes to GamePlayControl.HudElementAdd.
	/// </summary>
	private void mobileInit()
	{
		bool  flip					= gSys.Settings.FlipControls;
		Vector2 screenSize			= new Vector2(Screen.width, Screen.height);
		float sizeMul				= gSys.Info.SizeMul;
		// 24/4 is integer division and yields 6. With SizeMul 1 and ControlButtonSize 2, the size
		// is 112 + 6×2 = 124 px.
		float buttonDimension		= Mathf.FloorToInt(112 * sizeMul) + Mathf.FloorToInt(24/4 * sizeMul) * gSys.Settings.ControlButtonSize;

		// buildButton skips HUD registration when no GamePlayControl exists.
		GamePlayControl GPC = GameObject.FindObjectOfType<GamePlayControl>();

		// Positions are fractions of the screen size and mark the button center.
		mKeys.Gas		= buildButton("mKey_gas", "UI/Controls/steer_forward",		new Vector2(flip ? 0.1f : 0.9f, 0.450f),		screenSize, buttonDimension, GPC, new Vector3(0.3f * (flip ? -1: 1), 0f, 0f));
		mKeys.Brake		= buildButton("mKey_brake", "UI/Controls/steer_brake",		new Vector2(flip ? 0.25f: 0.75f, 0.320f),		screenSize, buttonDimension, GPC, new Vector3(0.15f* (flip ? -1: 1), -.5f, 0f));
		mKeys.Reverse	= buildButton("mKey_reverse", "UI/Controls/steer_reverse",	new Vector2(flip ? 0.1f : 0.9f, 0.200f),		screenSize, buttonDimension, GPC, new Vector3(0.2f * (flip ? -1: 1), -.2f, 0f));
		
		switch (mKeys.SteeringMethod)
		{
		case MobileSteeringMethod.Arrows:
			Vector2 rightPlacement		= new Vector2(flip ? 0.9f : 0.1f, 0.320f);
			Vector2 leftPlacement		= new Vector2(flip ? 0.75f : 0.25f, 0.250f);
			
			// Unflipped, Left sits at x 0.1 and Right at 0.25; flipped, Left is at 0.75 and Right
			// at 0.9, so Left stays to the left of Right.
			mKeys.Left					= buildButton("mKey_left", "UI/Controls/steer_arrows_left",		flip ? leftPlacement : rightPlacement, 	screenSize, buttonDimension, GPC, new Vector3(-0.3f * (flip ? -1: 1), -0.1f, 0f));
			mKeys.Right					= buildButton("mKey_right", "UI/Controls/steer_arrows_right",	flip ? rightPlacement : leftPlacement, 	screenSize, buttonDimension, GPC, new Vector3(-0.2f * (flip ? -1: 1), -0.5f, 0f));
			break;
		case MobileSteeringMethod.Wheel:
			mobileWheelInit();
			break;
		}
		
		if (gSys.Settings.LegacyViewSwitch)																				// Legacy mode on / off
		{
			GUITexture camReset			= buildButton("mKey_camReset", "UI/Controls/cam_reset",	new Vector2(flip ? 0.25f : 0.75f, 0.4955f),	screenSize, buttonDimension, GPC, new Vector3(0.4f * (flip ? -1: 1), 0.3f, 1f));
			// Replaces the fractional placement, stacking camReset 0.775 of its height above the
			// brake button and camTop the same distance below it.
			camReset.pixelInset			= sourceRelative(mKeys.Brake.pixelInset, camReset.pixelInset.height * 0.775f);		// above brake
			GUITexture camTop			= buildButton("mKey_camTop", "UI/Controls/cam_top",		new Vector2(flip ? 0.25f : 0.75f, 0.1475f),	screenSize, buttonDimension, GPC, new Vector3(0.25f * (flip ? -1: 1), -0.4f, 1f));
			camTop.pixelInset			= sourceRelative(mKeys.Brake.pixelInset, -(camTop.pixelInset.height * 0.775f));	// below brake

			Rect pCR					= camReset.pixelInset;
			Rect pCT					= camTop.pixelInset;
			// Hit areas are horizontal bands within each texture: reset uses 17.5%–57.5% of its
			// height, top uses 52.5%–82.5%, and near uses the bottom 30% of camTop.
			mKeys.AreaCamReset			= new Rect(pCR.x, pCR.y + pCR.height * 0.175f, pCR.width, pCR.height * 0.4f);
			mKeys.AreaCamTop			= new Rect(pCT.x, pCT.y + pCT.height * 0.525f, pCT.width, pCT.height * 0.3f);
			mKeys.AreaCamNear			= new Rect(pCT.x, pCT.y, pCT.width, pCT.height * 0.3f);
		}
		else 
		{
			// Without the legacy option, one strip sits 2 px from the top-right corner and is
			// split into three 30% zones: near on the left, top in the middle and reset on the
			// right.
			GUITexture legacyView		= Instantiate(Resources.Load<GUITexture>("UI/Controls/mKey_legacy_view")) as GUITexture;
			legacyView.pixelInset 	= new Rect(screenSize.x-2 - legacyView.pixelInset.width, 
			                          		   screenSize.y-2 - legacyView.pixelInset.height, 
			                          		   legacyView.pixelInset.width, legacyView.pixelInset.height);
			
			Rect pLV					= legacyView.pixelInset;
			float third					= pLV.width * 0.30f;
			mKeys.AreaCamReset			= new Rect(pLV.x + (pLV.width-third), pLV.y, third, pLV.height);
			mKeys.AreaCamTop			= new Rect(pLV.x + (pLV.width*0.5f-third*0.5f), pLV.y, third, pLV.height);
			mKeys.AreaCamNear			= new Rect(pLV.x, pLV.y, third, pLV.height);
			GPC.HudElementAdd(legacyView.transform, legacyView.transform.position, new Vector3(1.35f, legacyView.transform.position.y, legacyView.transform.position.z), true);
		}

		///////////////////
		/// BLINKER
		///////////////////

		GUITexture blinkBase		= Instantiate(Resources.Load<GUITexture>("UI/Controls/mKey_blink_base")) as GUITexture;
		// Centered horizontally, with its bottom edge raised by half its own height.
		blinkBase.pixelInset		= new Rect(screenSize.x * 0.5f - blinkBase.pixelInset.width * 0.5f,
		                              		   blinkBase.pixelInset.height * 0.5f,
		                              		   blinkBase.pixelInset.width, blinkBase.pixelInset.height);
		GPC.HudElementAdd(blinkBase.transform, blinkBase.transform.position, new Vector3(blinkBase.transform.position.x, -0.5f, blinkBase.transform.position.z), true);

		float blinkThird			= blinkBase.pixelInset.width * 0.3f;
		Rect pBB					= blinkBase.pixelInset;

		// All three flashers share the base's rectangle. The left, center and right 30% of the
		// base are the tap areas.
		mKeys.FlasherLeft			= Instantiate(Resources.Load<GUITexture>("UI/Controls/mKey_blink_left")) as GUITexture;
		GPC.HudElementAdd(mKeys.FlasherLeft.transform, mKeys.FlasherLeft.transform.position, new Vector3(mKeys.FlasherLeft.transform.position.x, -0.5f, mKeys.FlasherLeft.transform.position.z), true);
		mKeys.FlasherLeft.pixelInset	= blinkBase.pixelInset;
		mKeys.AreaBlinkLeft			= new Rect(pBB.x, pBB.y, blinkThird, pBB.height);

		mKeys.FlasherRight			= Instantiate(Resources.Load<GUITexture>("UI/Controls/mKey_blink_right")) as GUITexture;
		GPC.HudElementAdd(mKeys.FlasherRight.transform, mKeys.FlasherRight.transform.position, new Vector3(mKeys.FlasherRight.transform.position.x, -0.5f, mKeys.FlasherRight.transform.position.z), true);
		mKeys.FlasherRight.pixelInset	= blinkBase.pixelInset;
		mKeys.AreaBlinkRight		= new Rect(pBB.x + (pBB.width - blinkThird), pBB.y, blinkThird, pBB.height);

		mKeys.FlasherHazard			= Instantiate(Resources.Load<GUITexture>("UI/Controls/mKey_blink_center")) as GUITexture;
		GPC.HudElementAdd(mKeys.FlasherHazard.transform, mKeys.FlasherHazard.transform.position, new Vector3(mKeys.FlasherHazard.transform.position.x, -0.5f, mKeys.FlasherHazard.transform.position.z), true);
		mKeys.FlasherHazard.pixelInset	= blinkBase.pixelInset;
		mKeys.AreaBlinkHazard		= new Rect(pBB.x + (pBB.width * 0.5f - blinkThird * 0.5f), pBB.y, blinkThird, pBB.height);

		// Flashers start hidden; the blink-state switch in mobileControl shows them.
		mKeys.FlasherHazard.enabled = mKeys.FlasherRight.enabled = mKeys.FlasherLeft.enabled = false;
	}	

	/// <summary>
	/// Places the wheel and derives the values that touch handling needs, in both coordinate
	/// systems.
	/// </summary>
	private void mobileWheelInit()
	{
		bool flip					= gSys.Settings.FlipControls;
		mKeys.Wheel.texture			= Resources.Load<Texture2D>("UI/Controls/steer_wheel");
		float sizeMul				= gSys.Info.SizeMul;
		// With SizeMul 1 and ControlWheelSize 3, the size is 240 + 6×3 = 258 px.
		mKeys.Wheel.size 			= Mathf.FloorToInt(240 * sizeMul) + Mathf.FloorToInt(24/4 * sizeMul) * gSys.Settings.ControlWheelSize;
		
		mKeys.Wheel.cornerOffset	= flip ?  new Vector2(Mathf.FloorToInt(Screen.width-mKeys.Wheel.size - 25*sizeMul), Mathf.FloorToInt(25*sizeMul)) :			// upper left position
		                           	 	  new Vector2(Mathf.FloorToInt(25*sizeMul), Mathf.FloorToInt(25*sizeMul));
		
		mKeys.Wheel.held 			= false;
		// placement is in GUI coordinates (top-left origin), so subtracting size and offset from
		// Screen.height puts the wheel near the bottom edge.
		mKeys.Wheel.placement  		= new Rect(mKeys.Wheel.cornerOffset.x, Screen.height - mKeys.Wheel.size - mKeys.Wheel.cornerOffset.y, 
		                           			   mKeys.Wheel.size, mKeys.Wheel.size);
		
		// texCenter converts back to bottom-left coordinates so it can be compared directly with
		// touch positions.
		mKeys.Wheel.texCenter		= new Vector2(mKeys.Wheel.placement.x + (mKeys.Wheel.placement.width*0.5f),
		                           				  Screen.height - mKeys.Wheel.placement.y - (mKeys.Wheel.placement.height*0.5f));
		
		mKeys.Wheel.angle			= 0;
		
		// The touch area is 1.4 times the wheel size and centered on it, so a grab slightly
		// outside the texture still counts.
		float helpingSize			= mKeys.Wheel.size * 1.4f;													// slightly bigger then wheel to catch touches
		mKeys.Wheel.touchArea		= new Rect(mKeys.Wheel.placement.center.x - helpingSize*0.5f,
		                               	   mKeys.Wheel.placement.center.y - helpingSize*0.5f,					// y axis flip up
		                               	   helpingSize, helpingSize);
		
		mKeys.Wheel.draw			= true;
		mKeys.Wheel.toSteerAngle	= new Range(){ Min = -MaxWheelAngle, Max = MaxWheelAngle };					// wheel angle convert to steer values
	}

	/// <summary>
	/// Creates a GUITexture object centered at a screen fraction and sized dimension by dimension
	/// pixels. A zero transform scale leaves only pixelInset to set the drawn size, in pixels.
	/// </summary>
	private GUITexture buildButton (string name, string dataPath, Vector2 screenPosition, Vector2 screenSize, float dimension, GamePlayControl transportGPC, Vector3 outside)
	{		
		Texture2D tex			= Resources.Load<Texture2D>(dataPath);
		Rect psize				= new Rect(axisToPixel(screenPosition.x, screenSize.x, dimension*0.5f), 
		                                   axisToPixel(screenPosition.y, screenSize.y, dimension*0.5f) , 
		                                   dimension, dimension);
		
		GameObject o				= new GameObject(name);													// create
		o.transform.localScale		= new Vector3(0f, 0f, 1f);												// for scaling reasons in GPS
		o.AddComponent<GUITexture>();
		o.guiTexture.texture		= tex;																	// placement
		o.guiTexture.pixelInset		= psize;
		
		if (transportGPC)
			transportGPC.HudElementAdd(o.transform, Vector3.zero, outside, true);							// works, but you should call outside where size = 0
			
		
		return o.guiTexture;																				// register
	}

	private float axisToPixel(float relativePlacement, float screenAxisSize, float halfTexSize)
	{
		// Converts a fraction to the left or bottom pixel edge of a centered texture. For example,
		// 1920 × 0.9 − 62 = 1666.
		return screenAxisSize * relativePlacement - halfTexSize;
	}

	private Rect sourceRelative(Rect source, float horizontalRelative)										// relative pores
	{
		// Copies the rectangle, moved vertically by the given number of pixels.
		return new Rect(source.x, source.y + horizontalRelative, source.width, source.height);
	}

	/// <summary>
	/// Places a marker texture over a rectangle so a hit area can be seen; the flag chooses which
	/// marker asset and name are used.
	/// </summary>
	private void setDebugPoint (bool red, Rect rect)															// shows area for checking / debugging
	{
		if (red)
		{
			GUITexture marker		= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
			marker.pixelInset		= rect;
			marker.name				= "_[AREA]: held not detected";
		}
		else
		{
			GUITexture markerRight	= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker2")) as GUITexture;
			markerRight.pixelInset	= rect;
			markerRight.name		= "_[AREA]: fingerId";
		}
	}
	
	/// <summary>
	/// Shows marker textures over every camera and blinker hit area and the spin zone, to check
	/// layout on a device.
	/// </summary>
	private void showCamAreas()
	{
		GUITexture camMarkerL		= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
		camMarkerL.pixelInset		= mKeys.AreaCamNear;
		camMarkerL.name				= "_[AREA]: CamNear";
		
		GUITexture camMarkerC		= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
		camMarkerC.pixelInset		= mKeys.AreaCamTop;
		camMarkerC.name				= "_[AREA]: CamTop";
		
		GUITexture camMarkerR		= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
		camMarkerR.pixelInset		= mKeys.AreaCamReset;
		camMarkerR.name				= "_[AREA]: CamReset";
		
		GUITexture blinkerMarkerL	= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
		blinkerMarkerL.pixelInset	= mKeys.AreaBlinkLeft;
		blinkerMarkerL.name			= "_[AREA]: BlinkLeft";
		
		GUITexture blinkerMarkerH	= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
		blinkerMarkerH.pixelInset	= mKeys.AreaBlinkHazard;
		blinkerMarkerH.name			= "_[AREA]: BlinkHazard";
		
		GUITexture blinkerMarkerR	= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;
		blinkerMarkerR.pixelInset	= mKeys.AreaBlinkRight;
		blinkerMarkerR.name			= "_[AREA]: BlinkRight";
		
		GUITexture spinMarker		= Instantiate(Resources.Load<GUITexture>("UI/Global/area_checker")) as GUITexture;			// just visually
		spinMarker.pixelInset		= spinTouchArea;
		spinMarker.name				= "_[AREA]: SpinArea";
	}

	#endregion

	#region Features + Debugging
	public enum MobileSteeringMethod
	{
		Wheel,
		Tilt,
		Arrows
	}

	/// <summary>
	/// Wheel state shared by init, touch handling and OnGUI. angle is in degrees, tempAngle is the
	/// last unsigned finger angle, and a touchId of -1 means no finger.
	/// </summary>
	[Serializable]
	public class MobileSteeringWheel
	{
		
		[HideInInspector] public bool   held			= false;
		[HideInInspector] public bool   draw			= false;
		[HideInInspector] public float  size 			= 0;
		[HideInInspector] public float  angle 			= 0;
		[HideInInspector] public float  tempAngle 		= 0;
		[HideInInspector] public Vector2 cornerOffset	= Vector2.zero;			// Optional user Handling, should already be in the GUI Texture...		
		[HideInInspector] public Vector2 texCenter 		= Vector2.zero;
		[HideInInspector] public Vector2 deltaPivot		= Vector2.zero;
		[HideInInspector] public Range 	 toSteerAngle;
		[HideInInspector] public Rect 	 placement;
		[HideInInspector] public Rect 	 touchArea		= new Rect();					// Auto
		[HideInInspector] public Texture2D texture;
		[HideInInspector] public int 	touchId 		= -1;
	}

	/// <summary>
	/// Clickable must be true before mobileControl runs at all.
	/// </summary>
	[Serializable]
	public class MobileKeyData
	{
		public MobileSteeringMethod	 SteeringMethod = MobileSteeringMethod.Arrows;
		
		public GUITexture Gas;																// Controls. Just used my Gas method for both..?
		public GUITexture Brake;
		public GUITexture Reverse;

		public GUITexture Left;
		public GUITexture Right;

		public GUITexture FlasherLeft;
		public GUITexture FlasherRight;
		public GUITexture FlasherHazard;
		
		public Rect AreaCamReset;
		public Rect AreaCamTop;
		public Rect AreaCamNear;
		
		public Rect AreaBlinkLeft;
		public Rect AreaBlinkRight;
		public Rect AreaBlinkHazard;

		public MobileSteeringWheel Wheel;
		public bool Clickable;
	}

	/// <summary>
	/// isSteering is true while Steer is still ramping toward its target; steerVelo gives the
	/// remaining gap.
	/// </summary>
	public bool isSteering 	{ get { return targetSteer != Steer; } }
	public float steerVelo	{ get { return Mathf.Abs(targetSteer - Steer); } }

	/// <summary>
	/// Shows local values next to the vIO values divided back by 10000. It returns a placeholder
	/// until com and vIO exist.
	/// </summary>
	public string inputDebugLine
	{
		get
		{
			if (com && com.vIO != null)
			{						
				string gears	= "Gear [Mode: "+ com.AutoShiftMode + " VI: " + com.vIO.Get(Channel.Vehicle, 11) + "] ";
				string throttle = "Throttle ["+ Throttle.ToString("n2") + "/" + com.allowedThrottle.ToString("n2") + " VI: "+ (com.vIO.Get(Channel.Input, InputData.Throttle) / 10000f).ToString("n2") +"] ";
				string brake	= "Brake ["+ Brake.ToString("n2") + " Force(" + com.forceBrake.ToString("n1") + "/" + com.parkBrake.ToString("n1") + ") VI: "
					+ (com.vIO.Get(Channel.Input, InputData.Brake) / 10000f).ToString("n2") + "] ";
				string steer	= "Steer ["+ Steer.ToString("n2") + " VI: " + (com.vIO.Get(Channel.Input, InputData.Steer) / 10000f).ToString("n2") + "]";
				return gears + throttle + brake + steer;
			}
			else
			{
				return "NOT INITIALIZED";
			}
		}
	}

	/// <summary>
	/// Shows the wheel grab state and the touch hits that mobileControl logged this frame.
	/// </summary>
	public string debugLineTouchLog {
		get { 
			return "Wheel[ Held("+mKeys.Wheel.held+") Id("+mKeys.Wheel.touchId+") Angel("+mKeys.Wheel.angle.ToString("n0")+")]" +								// steer wheel
			" / Touches: " + touchLog;
		}
	}
	#endregion
}
