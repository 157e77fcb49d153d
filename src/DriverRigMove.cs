/*
 * Drives a humanoid Animator from scene transforms, and runs in edit mode as well as play mode.
 * During the IK pass it pins both hands and both feet to the transforms in Targets at full weight,
 * places the body, and aims the head at the look target. It also scrubs five animator layers to
 * fixed points of their pose clips, taken from the slider fields. ForceUpdate repeats the same
 * steps on demand and fetches the Animator itself if Start has not run yet. BoobMotion offsets the
 * Boobs transform's rotation from the angles captured in Start.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Animator))]
public class DriverRigMove : MonoBehaviour
{
	public IkTargets Targets;
	public Transform Boobs;
	public Material DriverMat;
	
	public float ShininessDriver = 1;

	/// <summary>
	/// Each slider is used as a normalized time into a pose clip on its own layer, so 0 selects the
	/// clip's first frame; clampRange applies the same 0 to 0.999 limits to values set from script.
	/// </summary>
	[Range(0.000f, 0.999f)] public float BendBody;
	[Range(0.000f, 0.999f)] public float SpreadLegLeft;
	[Range(0.000f, 0.999f)] public float SpreadLegRight;
	[Range(0.000f, 0.999f)] public float HandOpenLeft;
	[Range(0.000f, 0.999f)] public float HandOpenRight;
	
	#region prive
	
	protected Animator animator;
	/// <summary>
	/// Base local Euler angles of Boobs, read once in Start; BoobMotion adds to this base, so
	/// repeated calls replace the offset instead of accumulating it.
	/// </summary>
	Vector3 boobsOrigine;
	
	void Start()
	{ 
		animator = GetComponent<Animator>();
		animator.enabled = true;
		
		if(Boobs) boobsOrigine = Boobs.localEulerAngles;
	}
	
	
	/// <summary>
	/// Targets and every transform in it must be assigned, because nothing here checks them for
	/// null.
	/// </summary>
	void OnAnimatorIK()
	{
		IkMove(AvatarIKGoal.RightHand, Targets.HandRight);
		IkMove(AvatarIKGoal.LeftHand, Targets.HandLeft);
		IkMove(AvatarIKGoal.RightFoot, Targets.FootRight);
		IkMove(AvatarIKGoal.LeftFoot, Targets.FootLeft);
		
		animator.bodyPosition = Targets.Body.position;
		animator.bodyRotation = Targets.Body.rotation;
		
		// The overall look weight is 1, the body contributes 0.2 and the head 1, so mostly the
		// head turns toward the target.
		animator.SetLookAtWeight(1f, 0.2f, 1.0f);
		animator.SetLookAtPosition(Targets.Look.position);
		
		// DriverAnim side reactions
		animator.Play("Body_bend", 1, clampRange(BendBody));
		// Layers 1 to 5 must hold these state names. For example, SpreadLegLeft 0.5 freezes
		// LegSpreadLeft halfway through its clip.
		animator.Play("LegSpreadLeft", 2, clampRange(SpreadLegLeft));
		animator.Play("LegSpreadRight", 3, clampRange(SpreadLegRight));
		animator.Play("HandLeftOpenClose", 4, clampRange(HandOpenLeft));
		animator.Play("HandRightOpenClose", 5, clampRange(HandOpenRight));
	}
	
	public void BoobMotion(float shake, float bounce)
	{
		if(!Boobs) return;
		// The shake offset goes on X and the bounce offset on Y. For example, base (10,0,0) with
		// shake 2 and bounce -3 gives (12,-3,0).
		Boobs.localRotation = Quaternion.Euler(boobsOrigine.x + shake, boobsOrigine.y + bounce, boobsOrigine.z);
	}
	
	void IkMove(AvatarIKGoal bone, Transform target)
	{
		// A weight of 1 makes the target fully override the animated pose of that limb.
		animator.SetIKPositionWeight(bone, 1f);
		animator.SetIKRotationWeight(bone, 1f);
		animator.SetIKPosition(bone, target.position);
		animator.SetIKRotation(bone, target.rotation);
	}
	
	float clampRange(float val)
	{
		// For example, -0.2 becomes 0, 1.5 becomes 0.999 and 0.4 is kept.
		return val < 0 ? 0 : val > 0.999f ? 0.999f : val;
	}
	#endregion
	
	public void ForceUpdate()
	{
		// This covers a call made before Start has cached the Animator, for example in edit mode.
		if(animator == null) 
		{
			animator = GetComponent<Animator>();
			animator.enabled = true;
		}
		
		IkMove(AvatarIKGoal.RightHand, Targets.HandRight);
		IkMove(AvatarIKGoal.LeftHand, Targets.HandLeft);
		IkMove(AvatarIKGoal.RightFoot, Targets.FootRight);
		IkMove(AvatarIKGoal.LeftFoot, Targets.FootLeft);
		
		animator.bodyPosition = Targets.Body.position;
		animator.bodyRotation = Targets.Body.rotation;
		
		animator.SetLookAtWeight(1f, 0.2f, 1.0f);
		animator.SetLookAtPosition(Targets.Look.position);
		
		// DriverAnim side reactions
		animator.Play("Body_bend", 1, clampRange(BendBody));
		animator.Play("LegSpreadLeft", 2, clampRange(SpreadLegLeft));
		animator.Play("LegSpreadRight", 3, clampRange(SpreadLegRight));
		animator.Play("HandLeftOpenClose", 4, clampRange(HandOpenLeft));
		animator.Play("HandRightOpenClose", 5, clampRange(HandOpenRight));
	}
}
