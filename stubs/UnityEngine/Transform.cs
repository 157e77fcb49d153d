// Stand-in for UnityEngine.Transform (Unity engine, not available here): a parent/child hierarchy with
// world and local position, rotation and scale, directions, LookAt, point/direction conversion and FindChild.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only local position, rotation and scale are stored; world values are computed on each read
	/// through the parent chain, and SetParent reads the world pose before relinking so it can keep
	/// it.
	/// </summary>
	public class Transform : Component
	{
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
				localScl = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
			}
		}

		public Transform root { get { return parentTransform != null ? parentTransform.root : this; } }

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentTransform != null ? parentTransform.TransformPoint(localPos) : localPos; }
			set { localPos = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parentTransform != null ? parentTransform.rotation * localRot : localRot; }
			set { localRot = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies scales axis by axis and ignores rotation; Unity derives lossyScale from the
		/// world matrix, so the two differ under a rotated parent with uneven scale.
		/// </summary>
		public Vector3 lossyScale { get { return parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScl) : localScl; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			Vector3 s = lossyScale;
			return new Vector3(div(local.x, s.x), div(local.y, s.y), div(local.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, Vector3.up);
		}

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.children.Find(c => c && c.name == part);
				if (current == null)
					return null;
			}
			return current;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		static float div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}
