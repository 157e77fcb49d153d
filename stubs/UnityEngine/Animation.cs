// Stand-in for Unity's animation (Unity engine, not available here): an Animator that keeps the IK goals,
// body pose, look-at and the state played on each layer; AnimationCurve evaluated linearly between its keys.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

	public struct AnimatorStateInfo
	{
		internal string state;
		public float normalizedTime;
		public bool IsName(string name) { return state == name; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<AvatarIKGoal, Vector3> ikPosition = new Dictionary<AvatarIKGoal, Vector3>();
		readonly Dictionary<AvatarIKGoal, Quaternion> ikRotation = new Dictionary<AvatarIKGoal, Quaternion>();
		readonly Dictionary<AvatarIKGoal, float> ikPositionWeight = new Dictionary<AvatarIKGoal, float>();
		readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();

		public Vector3 bodyPosition { get; set; }
		public Quaternion bodyRotation { get; set; }
		public Vector3 lookAtPosition { get; private set; }
		public float lookAtWeight { get; private set; }

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPosition[goal] = goalPosition; }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRotation[goal] = goalRotation; }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikPositionWeight[goal] = value; }
		/// <summary>
		/// This stub ignores the weight, while Unity stores it for GetIKRotationWeight.
		/// </summary>
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
		public Vector3 GetIKPosition(AvatarIKGoal goal) { Vector3 v; return ikPosition.TryGetValue(goal, out v) ? v : Vector3.zero; }
		public Quaternion GetIKRotation(AvatarIKGoal goal) { Quaternion q; return ikRotation.TryGetValue(goal, out q) ? q : Quaternion.identity; }
		public float GetIKPositionWeight(AvatarIKGoal goal) { float w; return ikPositionWeight.TryGetValue(goal, out w) ? w : 0f; }

		/// <summary>
		/// Only weight is kept here; Unity also applies bodyWeight and headWeight.
		/// </summary>
		public void SetLookAtWeight(float weight, float bodyWeight, float headWeight) { lookAtWeight = weight; }
		public void SetLookAtPosition(Vector3 lookAtPosition) { this.lookAtPosition = lookAtPosition; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			layers[layer] = new AnimatorStateInfo { state = stateName, normalizedTime = normalizedTime };
		}

		/// <summary>
		/// normalizedTime stays where Play set it in this stub, while Unity advances it as the
		/// state plays.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			return layers.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo();
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[System.Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve() : this(new Keyframe[0]) { }

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys.OrderBy(k => k.time).ToArray();
		}

		/// <summary>
		/// This stub lerps straight between neighbouring keys, unlike Unity, which follows each
		/// key's tangents.
		/// </summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			return keys[keys.Length - 1].value;
		}
	}
}
