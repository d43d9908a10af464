// Stand-in for the Unity engine, not Unity itself: the vector and geometry value types, with only
// the members that the agent, the example game and the tests use.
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
		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}
		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		public Vector3(float x, float y) : this(x, y, 0f)
		{
		}
		public static Vector3 zero
		{
			get { return new Vector3(0f, 0f, 0f); }
		}
		public float this[int index]
		{
			// Any index other than 0 or 1 gives z in this stub, where Unity throws
			// IndexOutOfRangeException outside 0 to 2.
			get { return index == 0 ? x : index == 1 ? y : z; }
		}
		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}
		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}
		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}
		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
		public bool Contains(Vector2 point)
		{
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}
		public Vector3 GetPoint(float distance)
		{
			return origin + direction * distance;
		}
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		/// <summary>
		/// Unity normalizes the normal here; this stub keeps it as given.
		/// </summary>
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal;
			distance = -Vector3.Dot(inNormal, inPoint);
		}
		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(normal, point) + distance;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}
		public Vector3 min
		{
			get { return center - size * 0.5f; }
		}
		public Vector3 max
		{
			get { return center + size * 0.5f; }
		}
		// Slab test: the distance along the ray to where it enters the box, 0 from inside.
		public bool IntersectRay(Ray ray, out float distance)
		{
			float enter = 0f;
			float exit = float.PositiveInfinity;
			distance = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				float origin = ray.origin[axis], direction = ray.direction[axis];
				if (direction == 0f)
				{
					if (origin < min[axis] || origin > max[axis])
					{
						return false;
					}
					continue;
				}
				float near = (min[axis] - origin) / direction, far = (max[axis] - origin) / direction;
				enter = Math.Max(enter, Math.Min(near, far));
				exit = Math.Min(exit, Math.Max(near, far));
			}
			distance = enter;
			return enter <= exit;
		}
	}
}
