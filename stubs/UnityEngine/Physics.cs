// Stand-in for Unity's physics (Unity engine, not available here): nothing is simulated. Rigidbodies,
// wheel colliders and joints keep what is set on them; Physics.Raycast finds the nearest enabled BoxCollider
// on a ray; collisions reach scripts as Collision messages that a caller sends.
using System.Collections.Generic;

namespace UnityEngine
{
	public class PhysicMaterial : Object { }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 centerOfMass;
		// every force given, as (force, position), for whoever plays the physics
		public readonly List<KeyValuePair<Vector3, Vector3>> Forces = new List<KeyValuePair<Vector3, Vector3>>();

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			AddForceAtPosition(force, position, ForceMode.Force);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			Forces.Add(new KeyValuePair<Vector3, Vector3>(force, position));
			// Only VelocityChange alters velocity here, at once and without spin, while Unity
			// applies every mode during its physics step.
			if (mode == ForceMode.VelocityChange)
				velocity += force;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public PhysicMaterial sharedMaterial;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public struct WheelHit
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider collider;
		public float force;
		public float forwardSlip;
		public float sidewaysSlip;
	}

	public class WheelCollider : Collider
	{
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;
		public float rpm;
		public float radius = 0.5f;
		public float suspensionDistance = 0.1f;
		public Vector3 center = Vector3.zero;

		public bool GetGroundHit(out WheelHit hit)
		{
			RaycastHit ray;
			hit = new WheelHit();
			// Unlike Unity, this stub never fills force, forwardSlip or sidewaysSlip, so they stay
			// zero.
			if (!Physics.Raycast(transform.TransformPoint(center), -transform.up, out ray, suspensionDistance + radius))
				return false;
			hit.point = ray.point;
			hit.normal = ray.normal;
			hit.collider = ray.collider;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider ? collider.transform : null; } }
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			// Unity's default mask excludes the Ignore Raycast layer; this stub's ~0 tests every
			// layer.
			return Raycast(origin, direction, out hitInfo, maxDistance, ~0);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = float.PositiveInfinity };
			direction = direction.normalized;
			// This stub tests only BoxColliders, including those on inactive objects, while Unity
			// tests every collider type on active objects.
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0)
					continue;
				Transform t = box.transform;
				Vector3 o = t.InverseTransformPoint(origin) - box.center;
				Vector3 d = t.InverseTransformPoint(origin + direction) - box.center - o;
				Vector3 half = box.size * 0.5f;
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				int axis = -1;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					if (Mathf.Abs(d[i]) < 1e-9f)
					{
						miss = o[i] < -half[i] || o[i] > half[i];
						continue;
					}
					float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
					if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
					if (t1 > near) { near = t1; axis = i; }
					far = Mathf.Min(far, t2);
					miss = near > far;
				}
				// a ray that starts inside a box doesn't hit it, as in Unity
				if (miss || near < 0f || near > maxDistance || near >= hitInfo.distance)
					continue;
				Vector3 normal = Vector3.zero;
				normal[axis] = -Mathf.Sign(d[axis]);
				hitInfo = new RaycastHit { point = origin + direction * near, normal = t.TransformDirection(normal), distance = near, collider = box };
			}
			return hitInfo.collider;
		}
	}

	public struct SoftJointLimit
	{
		public float limit;
		public float bounciness;
		public float spring;
		public float damper;
	}

	public class CharacterJoint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor, axis, connectedAnchor, swingAxis;
		public bool autoConfigureConnectedAnchor = true;
		public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
		public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
		public bool enableCollision;
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	public class Collision
	{
		public ContactPoint[] contacts = new ContactPoint[0];
		public Vector3 relativeVelocity;
	}
}
