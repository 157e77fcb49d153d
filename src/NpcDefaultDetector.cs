/*
 * Each frame, gathers every transform in AllNpcs that lies within 40 units of this object into
 * NearbyNpcs with its distance, then prints for each one whether it lies ahead, to a side or
 * behind, and whether its yaw follows, opposes or crosses this object's yaw. In the editor,
 * OnDrawGizmos draws the triangle A-B-C, labels its side lengths and its angles from the law of
 * cosines, and reports whether C lies between A and B. It also draws a sphere and a ray sized by
 * DrawDistance. Look is shared state: relativeDirection turns it toward each NPC, and the gizmo
 * pass later sets its yaw again.
 */
using UnityEngine;
using System.Collections.Generic;

public class NpcDefaultDetector : MonoBehaviour
{
	public float vTreshold = 0.98f;
	public int DrawDistance = 10;
	
	public List<Transform> AllNpcs = new List<Transform>();
	/// <summary>
	/// Replaced by a new list on every updateNearby call; each entry pairs an NPC transform with
	/// its distance from this object.
	/// </summary>
	public List<KeyValuePair<Transform, float>> NearbyNpcs = new List<KeyValuePair<Transform, float>>();
	
	public Transform Front;
	public Transform A, B, C;
	public Transform Look;
	
	public TextMesh angleA, angleB, angleC;
	public TextMesh lengthA, lengthB, lengthC;
	public TextMesh msg;
	
	private float a, b, c; // 3 lines
	private float alpha, beta, gamma; // 3 angles
	
	public float bTreshold;
	public float baseAngle;
	public Range angleRange;
	
	// if rotation needed
	private Transform my;
	
	// Player
	private VehicleCOM player;
	
	private void Start()
	{
		my = transform;
	}
	
	private void Update()
	{
		updateNearby();
		testDir();
	}
	
	private void OnDrawGizmos()
	{
		if (A && B && C && angleA && angleB && angleC && lengthA && lengthB && lengthC && msg)
		{
			Gizmos.DrawLine (A.position, C.position);
			Gizmos.DrawLine (B.position, C.position);
			Gizmos.color = Color.red;
			Gizmos.DrawLine (A.position, B.position);
		
			// Seitenverhältnisse
			a = Vector3.Distance (B.position, C.position);
			// Each label sits at the midpoint of the side it measures; side a is the one opposite
			// A, running from B to C.
			lengthA.transform.position = Vector3.Lerp (B.position, C.position, 0.5f);
			lengthA.text = a.ToString ("n2") + "m";
		
			b = Vector3.Distance (A.position, C.position);
			lengthB.transform.position = Vector3.Lerp (A.position, C.position, 0.5f);
			lengthB.text = b.ToString ("n2") + "m";
		
			c = Vector3.Distance (A.position, B.position);
			lengthC.transform.position = Vector3.Lerp (A.position, B.position, 0.5f);
			lengthC.text = c.ToString ("n2") + "m";
		
			// Winkelberechnung mittels Kosinus (graues Dreieck)
			alpha = (b * b + c * c - a * a) / (2f * b * c); // C
			beta  = (a * a + c * c - b * b) / (2f * a * c); // A
			gamma = (a * a + b * b - c * c) / (2f * a * b); // B
		
			// Acos turns each cosine into an angle in degrees; for an equilateral triangle every
			// cosine is 0.5, which gives 60 degrees.
			angleA.text = "Alpha = " + (Mathf.Acos (alpha) * Mathf.Rad2Deg).ToString ("n2") + "deg (Cos: " + alpha.ToString ("n2") + ")";
			angleB.text = "Beta = " + (Mathf.Acos (beta) * Mathf.Rad2Deg).ToString ("n2") + "deg (Cos: " + beta.ToString ("n2") + ")";
			angleC.text = "Gamma = " + (Mathf.Acos (gamma) * Mathf.Rad2Deg).ToString ("n2") + "deg (Cos: " + gamma.ToString ("n2") + ")";
		
			// Uses bTreshold and the three side lengths, not the positions.
			msg.text = isBetween (a, b, c, bTreshold) ? "IsBetween" : "NotBetween";
		}
		
		// DrawDistance 10 gives pp 0.1 and a sphere radius of 4; any value of 100 or more clamps
		// pp to 1 and the radius to 40.
		float pp = Mathf.Clamp01 (DrawDistance / 100f);
		float dVal = 40f * pp;
		
		Gizmos.color = Color.Lerp (Color.red, Color.green, pp);
		Gizmos.DrawWireSphere (transform.position, dVal);
		
		// The yaw comes from angleRange evaluated at 1 - pp, so a larger DrawDistance passes a
		// smaller argument.
		Look.eulerAngles = new Vector3 (0, angleRange.GetRangeValue (1f - pp), 0f);
		
		Gizmos.DrawRay (transform.position, Look.forward * dVal);
	}
	
	/// <summary>
	/// pointA, pointB and targetC are side lengths, so alpha and beta are the cosines of the angles
	/// at vertices A and B. Both near 1 means both angles are small, so C lies close to the segment
	/// AB. Example: a = b = 5, c = 8 gives cosines of 0.8, which fails a threshold of 0.98. A zero
	/// length makes a denominator zero; a NaN result fails both comparisons.
	/// </summary>
	private bool isBetween (float pointA, float pointB, float targetC, float treshold)
	{
		float alpha = (pointB * pointB + targetC * targetC - pointA * pointA) / (2f * pointB * targetC);
		float beta  = (pointA * pointA + targetC * targetC - pointB * pointB) / (2f * pointA * targetC);
		
		return (alpha >= treshold && beta >= treshold);
	}
	
	enum NearbysDirection { InFront, SideLeft, SideRight, Behind, Unknown }
	enum NearbysHeadings { Follow, Contrary, Crossing }
	
	/// <summary>
	/// Builds one line holding each nearby NPC's upper-case name, direction, heading and distance,
	/// then prints it; with no nearby NPCs it prints an empty string.
	/// </summary>
	private void testDir ()
	{
		string newStr = string.Empty;
		
		foreach (var pair in NearbyNpcs)
		{
			newStr += pair.Key.name.ToUpper () + ": " + relativeDirection (pair.Key.position).ToString () + " & " +
						relativeHeading (pair.Key.eulerAngles.y).ToString () + " (Dist: " + pair.Value.ToString ("n2") + ") | ";
		}
		
		print (newStr);
	}
	
	private void updateNearby ()
	{
		NearbyNpcs = new List<KeyValuePair<Transform, float>>();
		
		foreach (var tr in AllNpcs)
		{
			// The cut-off is the fixed value 40, not DrawDistance.
			float dist = Vector3.Distance (tr.position, my.position);
			
			if (dist < 40f)
			{
				NearbyNpcs.Add (new KeyValuePair<Transform, float>(tr, dist));
			}
		}
	}
	
	/// <summary>
	/// Turns Look toward the point and compares its yaw with this object's yaw. DeltaAngle returns
	/// a signed difference in -180..180. Under 5 degrees gives InFront and over 175 gives Behind.
	/// Example: a delta of -30 gives SideLeft.
	/// </summary>
	private NearbysDirection relativeDirection (Vector3 src)
	{
		Look.LookAt (src);
		
		float delta = Mathf.DeltaAngle (my.eulerAngles.y, Look.eulerAngles.y);
		float abs = Mathf.Abs (delta);
		
		if (abs < 5f)
		{
			return NearbysDirection.InFront;
		}
		else if (abs > 175f)
		{
			return NearbysDirection.Behind;
		}
		
		// Here abs is at least 5, so delta is either at most -5 or at least 5, and only its sign
		// decides.
		return (delta <= -5f) ? NearbysDirection.SideLeft : NearbysDirection.SideRight;
	}
	
	/// <summary>
	/// Compares only yaw: under 25 degrees of difference is Follow, over 155 is Contrary, and
	/// anything else, for example 90, is Crossing.
	/// </summary>
	private NearbysHeadings relativeHeading (float srcAngle)
	{
		float angle	= Mathf.Abs (Mathf.DeltaAngle (my.eulerAngles.y, srcAngle));
		
		if (angle < 25f)
		{
			return NearbysHeadings.Follow;
		}
		else if (angle > 155f)
		{
			return NearbysHeadings.Contrary;
		}
		
		return NearbysHeadings.Crossing;
	}
	
	/// <summary>
	/// Cosine between this object's forward axis and the direction to src: 1 straight ahead, -1
	/// behind. If src equals this position, the zero direction gives 0.
	/// </summary>
	private float verticalValue (Vector3 src)
	{
		return Vector3.Dot (my.forward, (src - my.position).normalized);
	}
	
	/// <summary>
	/// Same measure against the right axis, so it is positive to the right and negative to the
	/// left.
	/// </summary>
	private float horizontalValue (Vector3 src)
	{
		return Vector3.Dot (my.right, (src - my.position).normalized);
	}
}
