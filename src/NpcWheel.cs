/*
 * Moves and spins a visual wheel model to follow a WheelCollider each frame, and switches the
 * model between its original mesh and a low-detail mesh. With suspension on, a ray cast down from
 * the collider centre places the model one radius above the ground hit. On a miss, or with
 * suspension off, the model rests half the suspension travel below the centre. The rotation
 * combines a rolling angle built up from rpm with the steer angle.
 */
using UnityEngine;

[RequireComponent(typeof(WheelCollider))]
public class NpcWheel : MonoBehaviour
{
	public Transform Model;
	public Mesh LodMesh;
	[HideInInspector] public WheelCollider wCollider;
	[HideInInspector] public WheelHit wHit;
	public bool isGrounded;
	public bool usingSuspension = true;
	
	RaycastHit rHit;
	float fwdAngle;
	float avgSuspensionDist;
	
	Transform wColliderTransform;
	Vector3 center;
	Mesh origMesh;
	MeshFilter mInput;
	[HideInInspector] public Material matHi, matLo;
	
	void Awake()
	{
		wCollider = GetComponent<WheelCollider>();
		wColliderTransform = wCollider.transform;
		// Half the suspension travel is the resting offset used whenever the ray is not cast or
		// misses.
		avgSuspensionDist = wCollider.suspensionDistance * 0.5f;
		
		mInput = Model.GetComponent<MeshFilter>();
		origMesh = mInput.mesh;
		matHi = Model.renderer.sharedMaterial;
	}
	
	void Update()
	{
		center = wColliderTransform.TransformPoint(wCollider.center);
		isGrounded = wCollider.GetGroundHit(out wHit);
		
		// The ray length is travel plus radius, scaled by local Y scale; travel 0.3, radius 0.4
		// and scale 1 give 0.7.
		if(usingSuspension && Physics.Raycast(center, -wColliderTransform.up, out rHit, (wCollider.suspensionDistance + wCollider.radius) * transform.localScale.y))
		{
			Model.position = rHit.point + (wColliderTransform.up * wCollider.radius) * transform.localScale.y;
			// This gives compression as a fraction of travel; at 0 or below, the force debug line
			// is drawn magenta.
			float dampPlot = (-wColliderTransform.InverseTransformPoint(wHit.point).y - wCollider.radius) / wCollider.suspensionDistance;
			Debug.DrawLine(wHit.point, wHit.point + wColliderTransform.up * (wHit.force / 8000f), dampPlot <= 0 ? Color.magenta : Color.white);
			Debug.DrawLine(wHit.point, wHit.point - wColliderTransform.forward * wHit.forwardSlip, Color.green);
			Debug.DrawLine(wHit.point, wHit.point - wColliderTransform.right * wHit.sidewaysSlip, Color.red);
			
		} else 
			Model.position = center - wColliderTransform.up * avgSuspensionDist * transform.localScale.y;
		
		// The angle wraps back to 0 once it passes 360000 degrees.
		if(fwdAngle > 360000) fwdAngle = 0;
		// Multiplying rpm by 6 gives degrees per second, capped at ±9000. For example, 100 rpm at
		// a deltaTime of 0.02 adds 12 degrees.
		fwdAngle += Mathf.Clamp(wCollider.rpm,-1500,1500)*6 * Time.deltaTime;
		Model.rotation = wColliderTransform.rotation * Quaternion.Euler(fwdAngle, wCollider.steerAngle, 0f);
	}
	
	/// <summary>
	/// Nothing changes when LodMesh is unassigned. matLo is never set in this class, while matHi
	/// comes from Awake.
	/// </summary>
	public void setLod(bool low)
	{
		if(LodMesh)
		{
			if(low)
			{
				mInput.mesh = LodMesh;
				Model.renderer.sharedMaterial = matLo;
			
			} else {
				mInput.mesh = origMesh;
				Model.renderer.sharedMaterial = matHi;
			}
		}
	}
}
