// Stand-in for the Unity engine's math types (UnityEngine): plain C# versions of the vector,
// rotation, colour and Mathf members that the game code calls. Rotations are about z only (2D).
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 up => new Vector2(0, 1);

        public static float Distance(Vector2 a, Vector2 b) => ((Vector3)a - (Vector3)b).magnitude;

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1E-05f ? this / m : zero;
            }
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1E-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        /// <summary>
        /// Equals uses the approximate == here, unlike Unity, whose Vector3.Equals compares the
        /// components exactly.
        /// </summary>
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        /// <summary>
        /// Prints only x and y to one decimal, unlike Unity, which prints z as well.
        /// </summary>
        public override string ToString() => string.Format("({0:0.0}, {1:0.0})", x, y);
    }

    public struct Quaternion
    {
        public float z;

        /// <summary>
        /// Keeps only the z angle and drops x and y, unlike Unity, which builds a full 3D rotation.
        /// Because of this, q * v only turns v about z; for example, Euler(0, 0, 90) * (1, 0) gives
        /// (0, 1).
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { z = z };

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            double r = q.z * Math.PI / 180;
            float c = (float)Math.Cos(r);
            float s = (float)Math.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        /// <summary>
        /// Prints r, g and b without alpha, unlike Unity, which prints all four as RGBA.
        /// </summary>
        public override string ToString() => string.Format("({0:0.##},{1:0.##},{2:0.##})", r, g, b);
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Clamp01(float t) => t < 0 ? 0 : (t > 1 ? 1 : t);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float DeltaAngle(float current, float target)
        {
            float d = (target - current) % 360f;
            if (d < 0)
                d += 360f;
            return d > 180f ? d - 360f : d;
        }

        public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
                return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            float d = DeltaAngle(current, target);
            if (-maxDelta < d && d < maxDelta)
                return target;
            return MoveTowards(current, current + d, maxDelta);
        }

        // Critically damped spring towards the target angle over Time.deltaTime.
        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
        {
            // Unlike Unity's SmoothDampAngle, there is no maxSpeed clamp, and nothing stops the
            // result at the target when it overshoots.
            target = current + DeltaAngle(current, target);
            float omega = 2f / Max(0.0001f, smoothTime);
            float x = omega * Time.deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float temp = (currentVelocity + omega * change) * Time.deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * exp;
            return target + (change + temp) * exp;
        }
    }

    public static class Time
    {
        /// <summary>
        /// A settable field starting at 0.05, unlike Unity's read-only deltaTime, which the engine
        /// sets each frame.
        /// </summary>
        public static float deltaTime = 0.05f;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
    }
}
