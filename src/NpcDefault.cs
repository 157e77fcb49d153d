/*
 * Drives a traffic vehicle every frame. When Setup is true it takes input from the arrow keys.
 * Otherwise an AI loop registers the car with the TrafficControlCenter and steers it along chained
 * NpcWaypoint objects. Each AI frame checks whether the car should be removed, picks one FrontMan
 * from the other registered cars and the player, picks or advances a waypoint, and then turns
 * waypoint limits, spacing and steering angle into gas, brake and steer values on NpcEngine. Other
 * instances read this car's public myKmh, WpActive, iWaitForLight, imTurning and FrontMan, so a
 * wait spreads down a queue, while a coroutine adjusts detail once per second from the player
 * distance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

///////////////////////////////////////////////////////////
///////AdvancedController AiContoller for Overdoze2////////
///////////////////////////////////////////////////////////

[RequireComponent(typeof(NpcEngine))]
public class NpcDefault : MonoBehaviour {
	
	/// <summary>
	/// When true the car is driven by manualInput, is never registered with the
	/// TrafficControlCenter and starts no LOD coroutine.
	/// </summary>
	public bool Setup = false;
	public bool ShowDebug = false;
	/// <summary>
	/// Optional low-detail chassis mesh that optimizedLodding swaps in when the player's front
	/// point is more than 25 units away; left empty, the chassis never changes.
	/// </summary>
	public Mesh ChassieLow;
	
	/*AI-Related*/	
	[System.Serializable]
	public class UniquesStats  {
		public float SpeedDeviation;
		public float LaneDeviation;
		public float EngageDeviation;
		
		/// <summary>
		/// Added to the 40 km/h base target and to waypoint limits above 40 km/h; e.g. a roll of -7
		/// turns a 50 km/h limit into 43.
		/// </summary>
		public Range SpeedOffset = new Range(){Min = -10f, Max = 10f};
		/// <summary>
		/// Sideways shift along the waypoint's right vector, applied only when the active waypoint
		/// has no next chain link.
		/// </summary>
		public Range LaneOffset = new Range(){Min = -0.5f, Max = 0.5f};
		/// <summary>
		/// Gap the FrontMan must exceed before a car held by the traffic-jam rule may start again.
		/// </summary>
		public Range EngageOffset = new Range(){Min = 2f, Max = 10f};
		/// <summary>
		/// Passed to GetRangeValue with the FrontMan's speed to get spacingDist; Start shifts each
		/// bound independently by -1 to 3.
		/// </summary>
		public Range SpacingRange = new Range(){Min = 8f, Max = 18f};
	}
	public UniquesStats Uniques  = new UniquesStats();
	
	/// <summary>
	/// Where another vehicle lies relative to this car's heading, as classified by
	/// relativeDirection.
	/// </summary>
	public enum OthersDirection {
		InFront,
		SideLeft,
		SideRight,
		Behind,
		Unknown
	};
	/// <summary>
	/// How another vehicle's yaw compares to this car's, as classified by relativeHeading.
	/// </summary>
	public enum OthersHeading {
		Follow,
		Contrary,
		Crossing,
		Unknown
	};
	[System.Serializable]
	public class FrontManData {
		public bool  Detected       = false;
		public bool  IsPlayer       = false;
		/// <summary>
		/// True when the followed car, or the car it follows, waits at the same traffic light as
		/// this car's active waypoint.
		/// </summary>
		public bool  IsWaitForLight = false;
		public bool  IsTurning      = false;
		
		public NpcWaypoint WpActive;
		
		public float Speed          = 0f;
		public OthersDirection Direction = OthersDirection.Unknown;
		public OthersHeading   Heading   = OthersHeading.Unknown;
		/// <summary>
		/// 1000 means nothing ahead; it also exceeds any EngageDeviation, so a reset FrontMan
		/// always releases iWaitForEngage.
		/// </summary>
		public float Distance       = 1000f;
		public string Name          = string.Empty;
	}
	public FrontManData FrontMan;
	
	/// <summary>
	/// Set while touching a collider outside layer 8 and cleared on any collision exit; drives
	/// contactTime in invalid.
	/// </summary>
	bool  hasContact    = false;
	/// <summary>
	/// The mean of these two distances is the player's distance; plDistFrontal also drives the LOD
	/// thresholds and stays 0 until a player is found.
	/// </summary>
	float plDistFrontal = 0;
	float plDistRear    = 0;
	/// <summary>
	/// Seconds accumulated by invalid; each resets to zero as soon as its condition stops holding.
	/// </summary>
	float overturnTime  = 0;
	float unknownCaseTime = 0;
	float contactTime   = 0;
	
	/// <summary>
	/// Set from the waypoint's removeHere flag or on removal; it makes invalid return true and ends
	/// the LOD coroutine loop.
	/// </summary>
	public bool   removeImmediate = false;
	
	[HideInInspector]
	public bool   iWaitForLight = false;
	[HideInInspector]
	public bool   iWaitForEngage = false;
	[HideInInspector]
	public bool   imTurning     = false;
	/// <summary>
	/// Set by searchWaypoint when no waypoint passes its filters; deviationAngle then steers toward
	/// FallbackVector instead of straight ahead.
	/// </summary>
	public bool   shouldFallback= false;
	
	float steer  = 0f;
	float gas    = 0f;
	float brake  = 0f;
	
	/// <summary>
	/// targetSpeed is the lower of speedBySpacing and speedBySteerAngle; spacingDist and both
	/// partial speeds are also shown in the debug text.
	/// </summary>
	float targetSpeed;
	/// <summary>
	/// The original lane roll, restored by updateWaypointConditions after a driveExact waypoint has
	/// set LaneDeviation to 0.
	/// </summary>
	float cachedLaneDiviation;
	float spacingDist;
	float speedBySpacing;
	float speedBySteerAngle;
	
	[HideInInspector]
	public float  allowedSpeed  = 0f;
	[HideInInspector]
	public float  myKmh         = 0f;
	
	Transform     fallbackTarget;
	[HideInInspector]
	public NpcWaypoint WpActive;
	[HideInInspector]
	public NpcWaypoint turnEndPoint;
	
	private NpcEngine      myEngine;
	private NpcFx          myFx;
	private TrafficControlCenter tcc;
	private VehicleCOM    player;
	
	private Transform my;
	/// <summary>
	/// Child rotated by LookAt in deviationAngle and relativeDirection to measure yaw angles; its
	/// last rotation also sets the direction of the down ray in getWaypoint.
	/// </summary>
	private Transform navi;
	private Transform wpDebugShow;
	private Mesh ChassieOrig;
	private MeshFilter myMesh;
	private TextMesh debugText;
	
	//Debug
	public List<KeyValuePair<NpcDefault,float>> DetectedNpcs = new List<KeyValuePair<NpcDefault, float>>();
	List<NpcDefault> relatedNpcs = new List<NpcDefault>();
	
	[System.Serializable]
	public class TriangleData {
		public Vector3 cA;
		public Vector3 cB;
		public Vector3 cC;
	}
	/// <summary>
	/// Cleared by DetectorUpdate every AI frame and by OnDrawGizmosSelected after drawing.
	/// </summary>
	public List<TriangleData> tri = new List<TriangleData>();
	
	/// <summary>
	/// canTurnNow appends to this while ShowDebug is on, and onShowDebug empties it after each text
	/// update.
	/// </summary>
	string monitoringTxtList = string.Empty;
	string debugWpInfo;
	string debugFallbackWp;
	
	/// <summary>
	/// Caches components and child transforms and rolls the unique deviations; outside Setup it
	/// also registers with the TrafficControlCenter and starts the LOD loop. The name gets a number
	/// from 1000 to 9997, because both integer rolls exclude their upper bound.
	/// </summary>
	void Start () {
		
		//Engine
		myEngine      = GetComponent<NpcEngine>();
		//Fx
		myFx          = GetComponent<NpcFx>();
		//BasicSetup
		my            = transform;
		// The children chassie, navi and waypoint must exist; without them the lookups here return
		// null and the component setup fails.
		myMesh        = my.FindChild("chassie").GetComponent<MeshFilter>();
		ChassieOrig   = myMesh.mesh;
		navi          = my.FindChild("navi");
		wpDebugShow   = my.FindChild("waypoint");
		my.name       = "Npc_" + (Random.Range(1000,9000) + Random.Range(0,999));
		
		//Deviation (Uniques)
		Uniques.LaneDeviation = cachedLaneDiviation = Random.Range(Uniques.LaneOffset.Min, Uniques.LaneOffset.Max);
		Uniques.SpeedDeviation = Random.Range(Uniques.SpeedOffset.Min, Uniques.SpeedOffset.Max);
		Uniques.EngageDeviation = Random.Range(Uniques.EngageOffset.Min, Uniques.EngageOffset.Max);
		// Both bounds shift independently, so the minimum spacing can grow more than the maximum.
		Uniques.SpacingRange = new Range(){Min = Uniques.SpacingRange.Min + Random.Range(-1f,3f), Max = Uniques.SpacingRange.Max + Random.Range(-1f,3f)}; 
	
		
		//Apply general and custom deviations to target's speed
		targetSpeed   = 40f + Uniques.SpeedDeviation;
		
		//Searching for the TrafficControlCenter instance
		if(!Setup){
			// In AI mode a TrafficControlCenter must exist in the scene, because all detection and
			// waypoint lookup goes through it.
			tcc = FindObjectOfType(typeof(TrafficControlCenter)) as TrafficControlCenter;
			tcc.NpcManager(this,true);
			
			//Lod switching (used for mobile)
			StartCoroutine(optimizedLodding());
		}
	}
	
	/// <summary>
	/// Manual Setup cars never refresh myKmh, so it stays 0 for them.
	/// </summary>
	void FixedUpdate(){
		if(!Setup){
			myKmh = myEngine.Kmh; //Fixed because kmh-readings are done within this update slot
		}
	}
	/// <summary>
	/// Picks manual or AI control each frame; debug output follows in either mode.
	/// </summary>
	void LateUpdate () {
		if(Setup){
			manualInput();
		} else {
			ai ();
		}
		
		if(ShowDebug) onShowDebug();
	}
	
	/// <summary>
	/// Runs one AI frame in a fixed order: removal check, FrontMan detection, waypoint update,
	/// steering angle, speed limits, then engine inputs. Detection must come before the speed step,
	/// because speedBySpacing and the engage hold read FrontMan.
	/// </summary>
	void ai(){
		//Detect is valid. If not, remove
		if(invalid())
		{
			// Unregisters before destruction; Destroy takes effect at the end of the frame, so the
			// rest of this frame still runs.
			tcc.NpcManager(this,false);
			removeImmediate = true;
			Destroy(gameObject);
		}
		
		//Detect others on near space
		DetectorUpdate();
		
		//UpdateWPs
		if(!WpActive){
			// getWaypoint may set WpActive and allowedSpeed in time for deviationAngle below.
			getWaypoint();
		} else {
			// A car whose FrontMan already waits at the light or is turning does not set these
			// flags; it slows through spacing instead.
			iWaitForLight = (WpActive.TrafficLightControlled && !FrontMan.IsWaitForLight && !WpActive.isPassable);
			imTurning     = (WpActive.TurnPoint && !FrontMan.IsTurning);
			
			//Simple Turn detection
			if(iWaitForLight){
				// With a minimum of 0 the speed ramps down to zero as the light's waypoint comes
				// near.
				advancedSpeed(0f);
			} else if (imTurning){
				// Flat distance in world units to the turn waypoint.
				float kmhDist = Vector2.Distance(my.position.To2D(), WpActive.transform.position.To2D());
				//No-More-Action-Mode
				if(WpActive.WaitUntilFree && kmhDist < 30f){
					//Searching for relevants
					relatedNpcs = getRelatedNpcs(WpActive.transform.position);
					if(relatedNpcs.Count > 0){
						if(canTurnNow(relatedNpcs, WpActive.transform.position)){
							advancedSpeed(20f);
						} else {
							// Creeps up to the waiting line: e.g. 12 units away with a
							// PassingRadius of 4 allows 8 km/h, and at the radius itself it allows
							// 0.
							allowedSpeed = Mathf.Clamp(kmhDist - WpActive.PassingRadius,0f,20f);
						}
					} else advancedSpeed(20f);
				} else advancedSpeed(20f);
			} else {
				allowedSpeed = WpActive.KmhLimit;
			}
				
			//Passing reference
			if(Vector2.Distance(my.position.To2D(),WpActive.transform.position.To2D()) < WpActive.PassingRadius){
				if(WpActive.NextChainLink){
					//Instant setup of the next chainlink
					WpActive = WpActive.NextChainLink;
					updateWaypointConditions();
				} else WpActive = null;
			}
		}
		
		//Calculate deviation angle to the next target (and steer to)
		float deviation = deviationAngle();
		
		
		//Change speed regarding spacings/free-ways
		//Create a dynamic out from front-man-informations - this causes a suspense effect
		speedBySpacing = allowedSpeed;
		if(FrontMan.Detected){
			// Divides by 60, so 60 km/h maps to 1 and a stopped FrontMan maps to 0.
			float inKmh = FrontMan.Speed / 60f;
			//Space between us
			//reduce spacing by own kmh
			spacingDist =  Uniques.SpacingRange.GetRangeValue(inKmh);
			
			// Scales allowedSpeed by how far the gap lies beyond a speed-dependent buffer. For
			// example, allowedSpeed 50, inKmh 0.5, Distance 20 and spacingDist 12 give
			// (20-3.75)/22 = 0.74, so about 37 km/h; a gap of 3.75 or less gives 0.
			speedBySpacing = allowedSpeed - (allowedSpeed * Mathf.Clamp01(1f - Mathf.Clamp01((FrontMan.Distance-(7.5f*(1f-inKmh)))/(spacingDist+10f))));
		}
		
		//Calculate allowed speed due to steer-angle
		speedBySteerAngle = allowedSpeed * Mathf.Clamp(1f-(Mathf.Abs(deviation)/66), 0.25f,1f);
		
		//Selecting slowest value
		targetSpeed = Mathf.Min(speedBySpacing,speedBySteerAngle);
		
		//Traffic jam safety
		if(myKmh < 2f){
			if(FrontMan.Detected && FrontMan.Speed < 2f)
				iWaitForEngage = true;
		}
		if(FrontMan.Distance > Uniques.EngageDeviation)
			iWaitForEngage = false;
		if(iWaitForEngage) targetSpeed = 0f;
		
		//Setup Acceleration
		//brake
		myEngine.Brake = (targetSpeed < 3f ? 1f : Mathf.Clamp01((myKmh - targetSpeed)*0.05f));
		
		//gas
		myEngine.Gas   = Mathf.Clamp01(Mathf.Clamp01(1f-(myKmh - targetSpeed)) - myEngine.Brake);
		
		//steer
		myEngine.Steer = Mathf.Clamp(deviation / 33f,-1f,1f);
	}
	
	/// <summary>
	/// Returns the signed yaw in degrees, -180 to 180, from the car's heading to its target.
	/// Without a waypoint or fallback, the target lies 10 units straight ahead, which gives an
	/// angle of 0.
	/// </summary>
	float deviationAngle(){
		//AI-Steering
		//exists waypoint? Drive to this. Otherwise use fallback
		Vector3 targetVector = WpActive ? WpActive.transform.position + (WpActive.NextChainLink ? Vector3.zero : (WpActive.transform.right * Uniques.LaneDeviation))
										: (shouldFallback ? FallbackVector() : my.position + (my.forward*10));
		
		//Calculate alignment by angle
		//Source: http://stackoverflow.com/questions/1071627/turning-a-car-towards-a-waypoint
		navi.LookAt(targetVector);
		
		//return the final value
		return Mathf.DeltaAngle(my.rotation.eulerAngles.y, navi.rotation.eulerAngles.y);
	}
	
	/// <summary>
	/// Ramps allowedSpeed down with the distance to the active waypoint, never below minSpeed, and
	/// needs WpActive set. With KmhLimit 50, 24 units gives (24-4)/40 = 0.5, so 25; 10 units gives
	/// 7.5, which is raised to a minSpeed of 20.
	/// </summary>
	void advancedSpeed(float minSpeed){
		allowedSpeed = Mathf.Max(WpActive.KmhLimit * Mathf.Clamp01((Vector2.Distance(my.position.To2D(),WpActive.transform.position.To2D()) - 4)/40), minSpeed);
	}
	
	/// <summary>
	/// Casts 10 units down from navi. On a hit on layer 8, it finds which tcc.Roads collider was
	/// hit and searches that road's waypoints; if none matches, index 0 stays selected. Without a
	/// hit nothing changes.
	/// </summary>
	void getWaypoint(){
		//Are we front of a road?
		RaycastHit hit;
		if(Physics.Raycast(navi.position,-navi.up,out hit,10f) && hit.collider.gameObject.layer == 8){
			int  roadIndex  = 0;
			for(int i=0,j=tcc.Roads.Length;i<j;i++) {
					if(hit.collider == tcc.Roads[i].collider) {
						roadIndex = i;
						break;
					}
			}
			
			//So lets's check if there are some waypoints?
			WpActive = searchWaypoint(tcc.Roads[roadIndex].Waypoints);
			if(WpActive) updateWaypointConditions();
		}
	}
	
	/// <summary>
	/// Applies a newly activated waypoint's removal flag, speed limit, lane offset, turn end and
	/// blinker; FxOrder None leaves the blinker as it was.
	/// </summary>
	void updateWaypointConditions(){
		removeImmediate     = WpActive.removeHere;
		allowedSpeed        = WpActive.KmhLimit + (WpActive.KmhLimit > 40f ? Uniques.SpeedDeviation : 0f);
		Uniques.LaneDeviation          = WpActive.driveExact ? 0f : cachedLaneDiviation;
		
		if(WpActive.TurnPoint && WpActive.WaitUntilFree){
			turnEndPoint = wpGetTurnEndPoint(WpActive);
		} else turnEndPoint = null;

		switch(WpActive.FxOrder){
		case NpcWaypoint.FxOrders.None:
			break;
		case NpcWaypoint.FxOrders.BlinkLeft:
			myFx.BlinkMode = NpcFx.BlinkModes.Left;
			break;
		case NpcWaypoint.FxOrders.BlinkRight:
			myFx.BlinkMode = NpcFx.BlinkModes.Right;
			break;
		case NpcWaypoint.FxOrders.DisableBlinker:
			myFx.BlinkMode = NpcFx.BlinkModes.None;
			break;
		}
	
	}
	
	/// <summary>
	/// Rebuilds FrontMan every AI frame. Candidates are other cars within 40 units inside the
	/// 5-degree forward cone, and the nearest one that is not a stopped crossing car wins. The
	/// player then overrides it when nearer than both that car and 20 units, and inside the car's
	/// width line.
	/// </summary>
	void DetectorUpdate(){
		//reading the scanning result and create direction informations to setup an npc
		DetectedNpcs    = new List<KeyValuePair<NpcDefault,float>>();
		tri.Clear();
		
		float closest   = 1000f;
		foreach(NpcDefault others in tcc.allNpcs){
			float dist = 0f;
			if(others != this && (dist = Vector2.Distance(others.transform.position.To2D(),my.position.To2D())) < 40 && relativeDirection(others.transform.position,0f) == OthersDirection.InFront){
				DetectedNpcs.Add(new KeyValuePair<NpcDefault, float>(others,dist));
			}
		}
		//Process result
		if(DetectedNpcs.Count > 0){
			if(DetectedNpcs.Count == 1){
				//There is just one - it must be it!
				if(!(DetectedNpcs[0].Key.myKmh < 1 && relativeHeading(DetectedNpcs[0].Key.transform.eulerAngles.y) == OthersHeading.Crossing)){
					setFrontMan(DetectedNpcs[0].Key, DetectedNpcs[0].Value);
					closest = DetectedNpcs[0].Value;
				} else {
					//Reset
					FrontMan = new FrontManData();
				}
			}
			
			//Ok, there are at least two, lets search for the npc with the closest range
			else if(DetectedNpcs.Count > 1){
				// The default pair has a null Key, so FrontMan is reset when every candidate is a
				// stopped crossing car.
				KeyValuePair<NpcDefault, float> res = new KeyValuePair<NpcDefault, float>();
				foreach(KeyValuePair<NpcDefault, float> npc in DetectedNpcs){
					if(closest > npc.Value){
						if(npc.Key.myKmh < 1 && relativeHeading(npc.Key.transform.eulerAngles.y) == OthersHeading.Crossing){
							continue;							
						}
						closest = npc.Value;
						res     = npc;
					}
				}
				//Set it to front
				if(res.Key) setFrontMan(res.Key, res.Value);
				else FrontMan = new FrontManData();
			}
			
		} else {
			//Reset
			FrontMan = new FrontManData();
		}
		
		//Player detection
		if(player){
			
			//But only use this, if higher npc isn't more closer than player.
			//This will also affect LastMinute Detections
			//Because of this, an less important collider will scan front and if player is more "close" by the center calc, than use player as target
			plDistFrontal = Vector2.Distance(my.position.To2D(), player.PointFront.To2D());
			plDistRear    = Vector2.Distance(my.position.To2D(), player.PointRear.To2D());
			// closest stays 1000 when no car was chosen, and then the 20-unit cap alone decides.
			if((plDistFrontal + plDistRear) * 0.5f < Mathf.Min(closest, 20f) && inFrontOf(player.transform.position, my)){
				if(ShowDebug){
					tri.Add(new TriangleData(){cA = my.position + my.right, cB = my.position - my.right, cC = player.PointFront});
					tri.Add(new TriangleData(){cA = my.position + my.right, cB = my.position - my.right, cC = player.PointRear});
				}
				// Each crossCheck tests whether that player point projects onto the 2-unit segment
				// across this car, from its right side to its left.
				if(	crossCheck((my.position + my.right).To2D(), (my.position - my.right).To2D(), player.PointFront.To2D()) ||
					crossCheck((my.position + my.right).To2D(), (my.position - my.right).To2D(), player.PointRear.To2D()) ||
					crossCheck((my.position + my.right).To2D(), (my.position - my.right).To2D(), player.transform.position.To2D())
					){
				// A fresh FrontMan clears the light and turn flags, so the player never passes
				// those waits on.
				FrontMan = new FrontManData();
				FrontMan.Detected      = FrontMan.IsPlayer = true;
				FrontMan.Direction     = OthersDirection.InFront;
				FrontMan.Heading       = OthersHeading.Unknown;
				FrontMan.Speed         = player.Data.VeloKmh;
				FrontMan.Distance      = (plDistFrontal + plDistRear) * 0.5f;
				FrontMan.Name          = "Player";
				}
			}
		}
	}
	
	/// <summary>
	/// Copies the followed car's state into FrontMan in place. Light and turn waits pass on only
	/// between cars that share a traffic light or an active waypoint, and they include the followed
	/// car's own FrontMan flags, so the whole queue sees the wait.
	/// </summary>
	void setFrontMan(NpcDefault obj, float distance){
		FrontMan.Detected = true;
		FrontMan.IsPlayer = false;
		// Keeps the previous waypoint when the followed car has none.
		if(obj.WpActive) FrontMan.WpActive = obj.WpActive;

		if(WpActive){
			FrontMan.IsWaitForLight = (obj.iWaitForLight || obj.FrontMan.IsWaitForLight) && (FrontMan.WpActive && FrontMan.WpActive.AssociatedTrafficLight && FrontMan.WpActive.AssociatedTrafficLight == WpActive.AssociatedTrafficLight);
			FrontMan.IsTurning      = (obj.imTurning || obj.FrontMan.IsTurning) && (obj.WpActive && obj.WpActive == WpActive);

		} else {
			FrontMan.IsWaitForLight = FrontMan.IsTurning = false;
		}
	
		FrontMan.Direction     = relativeDirection(obj.transform.position,0f);
		FrontMan.Heading       = relativeHeading(obj.transform.eulerAngles.y);
		FrontMan.Speed         = obj.myKmh;
		FrontMan.Distance      = distance;
		FrontMan.Name          = obj.name;
	}
	
	/// <summary>
	/// Classifies a point by the signed yaw to it: within custom degrees (5 when custom is 0 or
	/// less) it is InFront, beyond 175 Behind, negative SideLeft, and otherwise SideRight. Rotates
	/// navi as a side effect.
	/// </summary>
	OthersDirection relativeDirection(Vector3 src, float custom) {
		navi.LookAt(src);
		float desiredAngle = Mathf.DeltaAngle(my.eulerAngles.y,navi.eulerAngles.y);
		float angle        = Mathf.Abs(desiredAngle);
		if(angle < (custom > 0f ? custom : 5f)) return OthersDirection.InFront;
		if(angle > 175f) return OthersDirection.Behind;
		if(desiredAngle <= (custom > 0f ? -custom : -5f)) return OthersDirection.SideLeft;
		return OthersDirection.SideRight;
	}
	/// <summary>
	/// Compares yaws only: within 25 degrees is Follow, beyond 155 Contrary, anything else
	/// Crossing; e.g. 90 degrees is Crossing.
	/// </summary>
	OthersHeading relativeHeading(float srcAngle){
		float a = Mathf.Abs(Mathf.DeltaAngle(my.eulerAngles.y,srcAngle));
		if(a < 25f) return OthersHeading.Follow;
		if(a > 155f) return OthersHeading.Contrary;
		return OthersHeading.Crossing;
	}
	/// <summary>
	/// Cosine between the forward axis and the direction to src, from 1 ahead to -1 behind;
	/// horizontalValue does the same on the right axis.
	/// </summary>
	float verticalValue(Vector3 src){
		return Vector3.Dot(my.forward,(src-my.position).normalized);
	}
	float horizontalValue(Vector3 src){
		return Vector3.Dot(my.right,(src-my.position).normalized);
	}
	
	/// <summary>
	/// Collects other cars within 55 units of the turn point that move faster than 3 km/h; that
	/// speed floor also keeps the travel-time division in canTurnNow away from zero. Returns an
	/// empty list when none match.
	/// </summary>
	List<NpcDefault> getRelatedNpcs(Vector3 sourcePoint){
		if(tcc.allNpcs.Count > 0){
			List<NpcDefault> res = new List<NpcDefault>();
			foreach(NpcDefault others in tcc.allNpcs){
				if(others != this && Vector2.Distance(others.transform.position.To2D(),sourcePoint.To2D()) < 55 && others.myKmh > 3f)
					res.Add(others);
			}
			return res.Count > 0 ? res : new List<NpcDefault>();
		} else return new List<NpcDefault>();
	}
	
	/// <summary>
	/// Counts cars that block the turn and returns true when there are none. A blocker is ahead,
	/// crossing, behind the turn end point, passes turnDirFilter, projects between this car and the
	/// turn end, and reaches the turn point within 5 seconds: 30 units at 36 km/h takes 3 seconds
	/// and blocks. Needs turnEndPoint set.
	/// </summary>
	bool canTurnNow(List<NpcDefault> npcs, Vector3 sourcePoint){
		int i = 0;
		if(npcs.Count > 0){
			foreach(NpcDefault others in npcs){		
				if(ShowDebug) monitoringTxtList += "\n[" + others.name + "]: ";
				if(inFrontOf(others.transform.position, transform)){
					if(ShowDebug) monitoringTxtList += "> " + relativeDirection(others.transform.position,0f) + " "; 
					if(relativeHeading(others.transform.eulerAngles.y) == OthersHeading.Crossing){
						if(ShowDebug) monitoringTxtList += "> " + relativeHeading(others.transform.eulerAngles.y) + " ";
						if(!inFrontOf(others.transform.position, turnEndPoint.transform) && turnDirFilter(turnEndPoint.transform, others.transform) ){
							if(ShowDebug) monitoringTxtList += "> " + myFx.BlinkMode + " ";
							if(crossCheck(transform, turnEndPoint.transform, others.transform)){
								if(ShowDebug) {
									monitoringTxtList += "> Cross me in " + (Vector2.Distance(others.my.position.To2D(),sourcePoint.To2D()) / (others.myKmh / 3.6f)).ToString("n2") + "sec ";
									tri.Add(new TriangleData(){cA = my.position, cB = turnEndPoint.transform.position, cC = others.transform.position});
								}
								if(Vector2.Distance(others.my.position.To2D(),sourcePoint.To2D()) / (others.myKmh / 3.6f) < 5f){
									if(ShowDebug)  monitoringTxtList += "> WAITING";
									i++;
								} else if(ShowDebug) monitoringTxtList += "> PASSING";
							}
						}
					}
				}
			}
		}		
		return i == 0;
	}
	
	/// <summary>
	/// Transform overload; returns false when any of the three is missing.
	/// </summary>
	bool crossCheck(Transform fromA, Transform toB, Transform targetC){
		return(targetC && fromA && toB) ? crossCheck(fromA.position.To2D(), toB.position.To2D(), targetC.position.To2D()) : false;
	}
	/// <summary>
	/// True when C lies in the band between the lines through A and B that are perpendicular to
	/// A-B, measured flat; the small negative threshold also admits points just outside.
	/// </summary>
	bool crossCheck(Vector2 fromA, Vector2 toB, Vector2 targetC){
		return isBetween(Vector2.Distance(toB, targetC), Vector2.Distance(fromA, targetC), Vector2.Distance(fromA, toB), -0.005f);
	}
	/// <summary>
	/// Takes the side lengths |BC|, |AC| and |AB| and uses the law of cosines for the angles at A
	/// and B; both cosines must reach the threshold. E.g. A(0,0), B(2,0), C(1,1) gives about 0.71
	/// twice, so true; C(3,0) gives -1 at B, so false.
	/// </summary>
	bool isBetween(float pointA, float pointB, float targetC, float treshold){
		return (((pointB*pointB) + (targetC*targetC) - (pointA*pointA)) / (2 * pointB * targetC) >= treshold) &&
		       (((pointA*pointA) + (targetC*targetC) - (pointB*pointB)) / (2 * pointA * targetC) >= treshold);
	}
	
	/// <summary>
	/// When both transforms exist and the blinker is Right, keeps only cars whose yaw is within 25
	/// degrees of the turn end point's yaw; in every other case the car passes.
	/// </summary>
	bool turnDirFilter(Transform point, Transform npc){
		return point != null && npc != null && myFx.BlinkMode == NpcFx.BlinkModes.Right ? Mathf.Abs(Mathf.DeltaAngle(point.eulerAngles.y, npc.eulerAngles.y)) < 25f : true;
	}
	
	/// <summary>
	/// Updates three timers and decides removal: overturned (quaternion x or z above 0.2) for over
	/// 3 seconds, unexplained standstill plus contact above 10 seconds, removeImmediate, or a
	/// height below -2. Must run once per frame, because the timers add Time.deltaTime.
	/// </summary>
	bool invalid(){

		overturnTime    =   (Mathf.Abs(my.rotation.x) > 0.2f || Mathf.Abs(my.rotation.z) > 0.2f) ?
							overturnTime+Time.deltaTime
							: 0f;
		
		//with newer versions we using the npc as dynamic obstacle for other players, so we need a ressousive (ut safe) way to solve stuck issues
		unknownCaseTime = (myKmh < 2f && 
			               !iWaitForLight && 
						   !imTurning && 
						   (FrontMan != null ? 
						   			(!FrontMan.IsPlayer && 
									 !FrontMan.IsWaitForLight && 
									 !FrontMan.IsTurning) : 
						   true) 
					       ) ? 
						   unknownCaseTime+Time.deltaTime : 
						   0f;
		
		contactTime     =   hasContact ? 
							contactTime+Time.deltaTime
							: 0f;
		
		// Hazards show above 6 seconds combined: 4 seconds stopped for no known reason plus 3
		// seconds of contact gives 7, so hazards go on without removal.
		if((unknownCaseTime + contactTime) > 6f){
			if(myFx.BlinkMode != NpcFx.BlinkModes.Hazard)
				myFx.BlinkMode = NpcFx.BlinkModes.Hazard;
		} else {
			if(myFx.BlinkMode == NpcFx.BlinkModes.Hazard)
				myFx.BlinkMode = NpcFx.BlinkModes.None;
		}
		
		return  (overturnTime > 3f ||
			    (contactTime + unknownCaseTime) > 10f ||
				removeImmediate ||
				transform.position.y < -2f) ?
				true : false;
	}
	
	/// <summary>
	/// Only the first contact point is checked, and contact with layer 8, the layer getWaypoint
	/// matches to roads, does not count.
	/// </summary>
	void OnCollisionEnter(Collision collInfo){
		//filter, unknown situations
		if(collInfo.contacts.Length > 0 && collInfo.contacts[0].otherCollider.gameObject.layer != 8)
			hasContact = true;
	}
	/// <summary>
	/// Any exit clears the contact state, even if other colliders still touch.
	/// </summary>
	void OnCollisionExit(Collision collInfo){
		hasContact = false;
	}
	
	/// <summary>
	/// Once per second until removal, it looks for the Player-tagged object while none is known. It
	/// then switches low wheel detail beyond 50 units, suspension within 20 and the chassis mesh
	/// beyond 25, all from plDistFrontal, which stays 0 and keeps full detail until a player is
	/// found.
	/// </summary>
	IEnumerator optimizedLodding(){
		while(!removeImmediate){
			if(!player){
				if(GameObject.FindGameObjectWithTag("Player"))
					player = GameObject.FindGameObjectWithTag("Player").transform.GetComponent<VehicleCOM>();
				
				// Reassigned on every pass while no player is known; needs a child named shadow
				// with a renderer.
				myEngine.Wheels.Fl.matLo = myEngine.Wheels.Fr.matLo = myEngine.Wheels.Rl.matLo = myEngine.Wheels.Rr.matLo = transform.FindChild("shadow").renderer.sharedMaterial;
			}
			
			yield return new WaitForSeconds(1f);
			myEngine.Wheels.Fl.setLod(plDistFrontal > 50f);
			myEngine.Wheels.Fr.setLod(plDistFrontal > 50f);
			myEngine.Wheels.Rl.setLod(plDistFrontal > 50f);
			myEngine.Wheels.Rr.setLod(plDistFrontal > 50f);
			
			myEngine.SwitchWheelSuspension(plDistFrontal < 20f);
			
			if(ChassieLow)
				myMesh.mesh = plDistFrontal > 25f ? ChassieLow : ChassieOrig;
		}
	}
	
	
	
	//WAYPOINT APPROCHES
	bool inFrontOf(Vector3 source, Transform dest){
		// Half-plane test that is true whenever source lies ahead of dest's plane, however far to
		// the side.
		return (Vector3.Dot((source-dest.position).normalized,dest.forward) > 0f);
	}
	
	/// <summary>
	/// Narrows a road's waypoints in stages: same Vertical flag, forward within 80 degrees of ours,
	/// ahead of the car, and within 2 units across and 60 in height. The first empty stage records
	/// its reason and sets shouldFallback, and success clears it. A single waypoint is returned
	/// unfiltered and leaves shouldFallback as it was.
	/// </summary>
	NpcWaypoint searchWaypoint(List<NpcWaypoint> availablePoints){
		debugWpInfo = string.Empty;
		//If there are any near waypoints
		if(availablePoints.Count > 0) {
			//If there is just one,... this is the one!
			if(availablePoints.Count == 1) {
				debugWpInfo = "<Single found>";
				return availablePoints[0];
			}
			
			//=============================================
			
			//Are we driving an vertical drive?
			bool driveVertical = getDirection();
			//Search if these WPs has the same orientation
			List<NpcWaypoint> ofSimilarOrientation = wpFilterOrientation(availablePoints, driveVertical);
			
			if(ofSimilarOrientation.Count > 0) {
				//Search if the points has the correct angle to me (so its a correct driving line)
				List<NpcWaypoint> ofMatchingAngle = wpFilterFwdAngle(ofSimilarOrientation);
				
				if(ofMatchingAngle.Count > 0){
					//are they front? are they behind us?
					List<NpcWaypoint> inFrontList = wpFilterInFront(ofMatchingAngle);

					if(inFrontList.Count > 0){
						List<NpcWaypoint> sideways = wpFilterSideways(inFrontList, driveVertical);
						if(sideways.Count > 0){
							shouldFallback = false;
							if(sideways.Count == 1){
								return sideways[0];
							} else {
								//Select one randomly
								//BUT, if there are chains, chose them an chain
								return wpSelectRandom(sideways);
							}
						} else {
							debugWpInfo = "<No sideway match>";
							shouldFallback = true;
						}
						
					} else {
						debugWpInfo = "<No in front>";
						shouldFallback = true;
					}
					
				} else {
					//no sideway waypoint found?
					debugWpInfo = "<No matching angle>";
					shouldFallback = true;
				}
				
			} else {
				debugWpInfo = "<No similar found>";
				shouldFallback = true;
			}
		} else {
			debugWpInfo = "<Nothing found>";
			shouldFallback = true;
		}
		return null;
	}
	
	//Return true if vertical
	bool getDirection(){
		// Sorts the heading into vertical or not by thresholds on the rotation quaternion's y
		// component; the result picks the axis in wpFilterSideways and FallbackVector.
		return (Mathf.Abs(my.rotation.y) <= 0.3826835f || Mathf.Abs(my.rotation.y) >= 0.9238796f);
	}
	
	List<NpcWaypoint> wpFilterOrientation(List<NpcWaypoint> waypoints, bool vertical){
		List<NpcWaypoint> req = new List<NpcWaypoint>();
			
		//Create filter
		foreach(NpcWaypoint single in waypoints){
			if(single.Vertical == vertical)
				req.Add(single);
		}		
		return req;
	}
	List<NpcWaypoint> wpFilterFwdAngle(List<NpcWaypoint> waypoints) {
		List<NpcWaypoint> req = new List<NpcWaypoint>();
		foreach(NpcWaypoint single in waypoints) {
			if(Vector3.Angle(single.transform.forward, my.forward) < 80f)
				req.Add(single);
		}
		return req;
	}
	
	List<NpcWaypoint> wpFilterInFront(List<NpcWaypoint> waypoints){
		List<NpcWaypoint> req = new List<NpcWaypoint>();
		
		foreach(NpcWaypoint single in waypoints){
			if(inFrontOf(single.transform.position, my))
				req.Add(single);
		}
		
		return req;	
	}
	
	/// <summary>
	/// Compares positions on the axis across travel, x when vertical and z otherwise. E.g. a
	/// vertical car at x 10 keeps points with x from 8 to 12, bounds included, and y within 60 of
	/// its own.
	/// </summary>
	List<NpcWaypoint> wpFilterSideways(List<NpcWaypoint> waypoints, bool vertical){
		List<NpcWaypoint> req = new List<NpcWaypoint>();
			
		foreach(NpcWaypoint single in waypoints){
			float mine      = vertical ? my.position.x : my.position.z;
			float point     = vertical ? single.transform.position.x : single.transform.position.z;
			
			Range onLine    = new Range(){Min = mine-2f, Max = mine+2f};
			
			float yMe       = my.position.y;
			float yPoint    = single.transform.position.y;
			
			Range height    = new Range(){Min = yMe-60, Max = yMe+60};
			
			if(onLine.InsideIncl(point) && height.InsideIncl(yPoint))
				req.Add(single);
		}
			
		return req;	
	}
	
	/// <summary>
	/// A pick that belongs to a chain is replaced by the first link of that chain that lies ahead.
	/// </summary>
	NpcWaypoint wpSelectRandom(List<NpcWaypoint> waypoints){
		int rnd = Random.Range(0,waypoints.Count);
		NpcWaypoint thisWP = waypoints[rnd];
		
		return thisWP.LastChainLink || thisWP.NextChainLink ? wpSelectFromChain(thisWP) : thisWP;
	}
	
	/// <summary>
	/// Walks back to the first link and collects every link except the last, then returns the first
	/// one ahead; if none is ahead, returns the given point.
	/// </summary>
	NpcWaypoint wpSelectFromChain(NpcWaypoint point){
		List<NpcWaypoint> start = new List<NpcWaypoint>();
		
		//Loop to start -> execute test, -> find all in behind -> select one
		//First step: Loop to start with scanning in free space
		
		NpcWaypoint trace = point;
		while(trace.LastChainLink){
			trace = trace.LastChainLink;
		}
		while(trace.NextChainLink){
			start.Add(trace);
			trace = trace.NextChainLink;
		}
		
		foreach(NpcWaypoint single in start){
			if(inFrontOf(single.transform.position, my)) return single;
		}
		
		return point; //fallback
	}
	
	/// <summary>
	/// Follows NextChainLink to the end of the chain, returning src itself when it has no next
	/// link.
	/// </summary>
	NpcWaypoint wpGetTurnEndPoint(NpcWaypoint src){
		NpcWaypoint res = src;
		while(res.NextChainLink){
			res = res.NextChainLink;
		}
		return res;
	}
	
	/// <summary>
	/// With no fallback target yet, it picks one from tcc.allWaypoints, turns on hazards and
	/// returns the car's own position for this frame. Afterwards it turns the blinker off, raises a
	/// zero allowedSpeed to 40, and aims 10 units along the target's forward from a point that
	/// takes the target's cross-axis coordinate and keeps the car's own travel-axis coordinate.
	/// </summary>
	Vector3 FallbackVector(){
		//=============
		//Activate hazard
		//=============
		if(!fallbackTarget){
			List<Transform> missing = tcc.allWaypoints;
			myFx.BlinkMode = NpcFx.BlinkModes.Hazard;

			fallbackTarget = (missing.Count > 0) ? fallbackFiltering(missing) : null;
			debugFallbackWp = "<>";
			return my.position;
		}
		myFx.BlinkMode = NpcFx.BlinkModes.None;
		
		//Setup emergency speed
		if(allowedSpeed <= 0f) allowedSpeed = 40f;	
		
		//=============
		//Make action
		//=============
		debugFallbackWp = "<" + fallbackTarget.name + ">";
		if(getDirection()){
			//make vertical fallback
			Vector3 target = new Vector3(fallbackTarget.position.x, my.position.y, my.position.z);
			target = target + (fallbackTarget.forward * 10);
			return target;
		} else {
			Vector3 target = new Vector3(my.position.x, my.position.y, fallbackTarget.position.z);
			target = target + (fallbackTarget.forward * 10);
			return target;
		}
	}
	
	/// <summary>
	/// Returns the nearest point facing within 89 degrees of our forward, or the nearest point
	/// overall when none does, using gSys.IndexOfSmallestValue on the distance array.
	/// </summary>
	Transform fallbackFiltering(List<Transform> points){
		List<Transform> tmp = new List<Transform>();
		
		foreach(Transform point in points){
			if(Vector3.Angle(my.forward, point.forward) < 89f) tmp.Add(point);
		}
		
		if(tmp.Count > 0){
			float[] d = new float[tmp.Count];
			for(int i=0,j=tmp.Count;i<j;i++) {
				d[i] = Vector3.Distance(tmp[i].position,my.position);
			}
			int s = gSys.IndexOfSmallestValue(d);
			return tmp[s];
		} else {
			float[] d = new float[points.Count];
			for(int i=0,j=points.Count;i<j;i++) {
				d[i] = Vector3.Distance(points[i].position,my.position);
			}
			int s = gSys.IndexOfSmallestValue(d);
			return points[s];
		}
		
	}
	
	/// <summary>
	/// Arrow keys ramp the pedals instead of setting them: gas rises 3 per second (full after about
	/// 0.33 s) and falls 5, while the brake rises 1 per second and falls 5. Steering follows the
	/// Horizontal axis directly.
	/// </summary>
	void manualInput(){
		if(Input.GetKey(KeyCode.UpArrow)){
			myEngine.Gas += Time.deltaTime * 3f;
		} else {
			myEngine.Gas -= Time.deltaTime * 5f;
		}
		
		myEngine.Gas = Mathf.Clamp01(myEngine.Gas);
		
		if(Input.GetKey(KeyCode.DownArrow) && myEngine.Brake < 1f){
			myEngine.Brake += Time.deltaTime * 1f;
		} else if(myEngine.Brake > 0f){
			 myEngine.Brake -= Time.deltaTime * 5f;
		} 
		
		myEngine.Brake = Mathf.Clamp01(myEngine.Brake);
		
		myEngine.Steer = Input.GetAxis("Horizontal");
	}
	
	/// <summary>
	/// Rebuilds the floating debug text each frame and then clears the turn monitoring log. The
	/// first call only creates the text field, so text appears from the next frame on.
	/// </summary>
	void onShowDebug(){
		// Calling FallbackVector here to place the marker also applies its blinker and
		// allowedSpeed changes, as in AI steering.
		if(fallbackTarget && shouldFallback && !WpActive) {
			wpDebugShow.position = FallbackVector();
			print("[" + name + "]: Is using a fallback target..");
		}
		
		//Debug Text infos
		if(debugText) {
			
			string relevants = " Relevants:";
			if(DetectedNpcs.Count > 0){
				foreach(KeyValuePair<NpcDefault,float> item in DetectedNpcs){
					relevants += " [" + item.Key.name + " @" + item.Value.ToString("n2") + "m]";
				}
			} else relevants += " <none>";
			
			string scanTxt = "InFront: " + (FrontMan.Detected ? (FrontMan.IsPlayer ? "<PLAYER>" : "<" + FrontMan.Name + ">") + "@" + FrontMan.Distance.ToString("n2") + "m" : "<none>") + relevants;
			string engineTxt = myKmh.ToString("n1") + "kmh / " + targetSpeed.ToString("n0") + "kmh" + " | [Road: " + allowedSpeed.ToString("n0") + "kmh][Spacing: "+
						   speedBySpacing.ToString("n2") + "kmh (" + spacingDist.ToString("n1") + "m)] [Turn: " + speedBySteerAngle.ToString("n2") + "kmh] " + "(G: " + myEngine.Gas.ToString("n1") + " B: " + myEngine.Brake.ToString("n1") + " S: " + myEngine.Steer.ToString("n1") + ")";

			string validityTxt = " Overturn("+overturnTime.ToString("n1")+"s) | UnknownStop("+unknownCaseTime.ToString("n1")+"s) | Stuck("+contactTime.ToString("n1")+"s)";
			string wpDistTxt = "(Dist: " + (WpActive ? Vector3.Distance(my.position,WpActive.transform.position).ToString("n1") + ")" : "<NoWaypoint>");
			string wpNameTxt = "'" + (WpActive ? WpActive.transform.parent ? WpActive.transform.parent.name + "/" + WpActive.name : WpActive.name : "<none>") + "'(" + ((getDirection()) ? "V" : "H") + ")";
			
			string lightTxt = "TrafficLight: " + (FrontMan.IsWaitForLight ? "<FrontManIsWaiting>" : (iWaitForLight ? "<ImWaiting>" : "<passing>"));
			string turnTxt = "Turning: " + (FrontMan.IsTurning ? "<FrontIsTurning>" : (imTurning ? "<ImTurning>" : "<noTurn>"));
			

			
			//Rotate about screen direction
			debugText.transform.rotation = Quaternion.identity;
			//Create Text
			debugText.text = "[SCAN]:     " + scanTxt +
				"\n [ENGINE]:   " + engineTxt +
				"\n[VALIDITY]: " + validityTxt +
				"\n[NAVI]:     " + lightTxt + " | " + turnTxt + " | Waypoint: " + wpNameTxt + wpDistTxt + "(FilterMsg: " + debugWpInfo + ")" +
				"\n[WATCHING]: " + (monitoringTxtList.Length > 0 ? monitoringTxtList : "<MonitoringNotNecessary>");
			monitoringTxtList = string.Empty;
		} else DebugBuildTextField();
	}
	/// <summary>
	/// Draws each recorded triangle with its base A-B in red and its sides to C in cyan, then drops
	/// the list so each is drawn once.
	/// </summary>
	void OnDrawGizmosSelected(){
		if(ShowDebug && tri.Count > 0){
			foreach(TriangleData data in tri){
				Gizmos.color = Color.cyan;
				Gizmos.DrawLine(data.cA, data.cC);
				Gizmos.DrawLine(data.cB, data.cC);
				Gizmos.color = Color.red;
				Gizmos.DrawLine(data.cA, data.cB);
			}
			tri = new List<TriangleData>();
		}
	}
	/// <summary>
	/// Creates a child text mesh 1 unit above the car using the DebugFont resource, which must
	/// exist under Resources for the material assignment to work.
	/// </summary>
	void DebugBuildTextField(){
		//Create Text
		GameObject textMesh = new GameObject("debugText");
		textMesh.transform.parent = my;
		textMesh.transform.localPosition = new Vector3(0,1,0);
		textMesh.AddComponent<TextMesh>();
		debugText = textMesh.GetComponent<TextMesh>();
		
		debugText.characterSize = 0.1f;
		debugText.anchor = TextAnchor.MiddleCenter;
		debugText.alignment = TextAlignment.Center;
		debugText.tabSize = 1f;
		debugText.font = Resources.Load<Font>("UI/Fonts/DebugFont");
		textMesh.renderer.material = debugText.font.material;
	}
}
