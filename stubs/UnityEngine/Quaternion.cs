// Stand-in for UnityEngine.Quaternion (Unity engine, not available here): a rotation with Unity's Euler order (Z, then X, then Y) and degree angles.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
			double sx = Math.Sin(hx), cx = Math.Cos(hx), sy = Math.Sin(hy), cy = Math.Cos(hy), sz = Math.Sin(hz), cz = Math.Cos(hz);
			return new Quaternion((float)(cy * sx * cz + sy * cx * sz), (float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz), (float)(cy * cx * cz + sy * sx * sz));
		}

		public Vector3 eulerAngles
		{
			get
			{
				double n = Math.Sqrt((double)x * x + (double)y * y + (double)z * z + (double)w * w);
				if (n == 0.0)
					return Vector3.zero;
				double qx = x / n, qy = y / n, qz = z / n, qw = w / n;
				double m00 = 1 - 2 * (qy * qy + qz * qz), m02 = 2 * (qx * qz + qw * qy), m10 = 2 * (qx * qy + qw * qz);
				double m11 = 1 - 2 * (qx * qx + qz * qz), m12 = 2 * (qy * qz - qw * qx), m20 = 2 * (qx * qz - qw * qy), m22 = 1 - 2 * (qx * qx + qy * qy);
				double c = Math.Sqrt(m10 * m10 + m11 * m11);
				double ex = Math.Atan2(-m12, c), ey, ez;
				if (c > 1e-6)
				{
					ey = Math.Atan2(m02, m22);
					ez = Math.Atan2(m10, m11);
				}
				else
				{
					ey = Math.Atan2(-m20, m00);
					ez = 0.0;
				}
				return new Vector3(degrees(ex), degrees(ey), degrees(ez));
			}
			set { this = Euler(value); }
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude == 0f)
				return identity;
			double h = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
		}

		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 fz = forward.normalized;
			// A zero forward vector silently gives identity here; Unity also returns identity but
			// logs that the look rotation viewing vector is zero.
			if (fz.sqrMagnitude == 0f)
				return identity;
			Vector3 rx = Vector3.Cross(upwards, fz);
			if (rx.sqrMagnitude < 1e-12f)
				rx = Vector3.Cross(fz, Vector3.Cross(Vector3.right, fz));
			rx = rx.normalized;
			Vector3 uy = Vector3.Cross(fz, rx);
			float t = rx.x + uy.y + fz.z, s;
			if (t > 0f)
			{
				s = Mathf.Sqrt(t + 1f) * 2f;
				return new Quaternion((uy.z - fz.y) / s, (fz.x - rx.z) / s, (rx.y - uy.x) / s, s / 4f);
			}
			if (rx.x > uy.y && rx.x > fz.z)
			{
				s = Mathf.Sqrt(1f + rx.x - uy.y - fz.z) * 2f;
				return new Quaternion(s / 4f, (uy.x + rx.y) / s, (fz.x + rx.z) / s, (uy.z - fz.y) / s);
			}
			if (uy.y > fz.z)
			{
				s = Mathf.Sqrt(1f + uy.y - rx.x - fz.z) * 2f;
				return new Quaternion((uy.x + rx.y) / s, s / 4f, (fz.y + uy.z) / s, (fz.x - rx.z) / s);
			}
			s = Mathf.Sqrt(1f + fz.z - rx.x - uy.y) * 2f;
			return new Quaternion((fz.x + rx.z) / s, (fz.y + uy.z) / s, s / 4f, (rx.y - uy.x) / s);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return n == 0f ? q : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static float Angle(Quaternion a, Quaternion b)
		{
			float d = Mathf.Min(Mathf.Abs(Dot(a, b)), 1f);
			return d > 0.999999f ? 0f : Mathf.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public override bool Equals(object other) { return other is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }

		static float degrees(double rad)
		{
			double d = rad * 180.0 / Math.PI % 360.0;
			float f = (float)(d <= 0.0 ? d + 360.0 : d);
			return f >= 360f ? 0f : f;
		}
	}
}
