// Stand-in for the Unity engine, not Unity itself: an orthographic camera looking along +z,
// colliders, ray casts, frustum tests and GUI elements, with only the members that the agent,
// the example game and the tests use.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		const float nearClipPlane = 0.3f;
		const float farClipPlane = 1000f;
		bool pixelRectSet;
		Rect ownPixelRect;
		public float depth;
		// Half the height of the view, in world units.
		public float orthographicSize = 5f;

		// The whole screen unless set.
		public Rect pixelRect
		{
			get { return pixelRectSet ? ownPixelRect : new Rect(0f, 0f, Screen.width, Screen.height); }
			set { ownPixelRect = value; pixelRectSet = true; }
		}
		public static Camera[] allCameras
		{
			get { return Array.FindAll(FindObjectsOfType(typeof(Camera)) as Camera[], c => c.enabled); }
		}
		public static Camera main
		{
			get { return Array.Find(allCameras, c => c.tag == "MainCamera"); }
		}
		float pixelsPerUnit
		{
			get { return pixelRect.height / (2f * orthographicSize); }
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect rect = pixelRect;
			Vector3 offset = position - transform.position;
			return new Vector3(rect.x + rect.width / 2f + offset.x * pixelsPerUnit, rect.y + rect.height / 2f + offset.y * pixelsPerUnit, offset.z);
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect rect = pixelRect;
			Vector3 eye = transform.position;
			Vector3 origin = new Vector3(eye.x + (position.x - rect.x - rect.width / 2f) / pixelsPerUnit,
				eye.y + (position.y - rect.y - rect.height / 2f) / pixelsPerUnit, eye.z + nearClipPlane);
			return new Ray(origin, new Vector3(0f, 0f, 1f));
		}
		// Left, right, bottom, top, near and far, each facing into the view.
		internal Plane[] FrustumPlanes()
		{
			Vector3 eye = transform.position;
			float halfHeight = orthographicSize;
			float halfWidth = orthographicSize * pixelRect.width / pixelRect.height;
			return new Plane[] {
				new Plane(new Vector3(1f, 0f, 0f), eye - new Vector3(halfWidth, 0f)),
				new Plane(new Vector3(-1f, 0f, 0f), eye + new Vector3(halfWidth, 0f)),
				new Plane(new Vector3(0f, 1f, 0f), eye - new Vector3(0f, halfHeight)),
				new Plane(new Vector3(0f, -1f, 0f), eye + new Vector3(0f, halfHeight)),
				new Plane(new Vector3(0f, 0f, 1f), eye + new Vector3(0f, 0f, nearClipPlane)),
				new Plane(new Vector3(0f, 0f, -1f), eye + new Vector3(0f, 0f, farClipPlane))
			};
		}
	}

	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return camera.FrustumPlanes();
		}
		// False when the whole box lies behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane plane in planes)
			{
				Vector3 farthest = new Vector3(plane.normal.x >= 0f ? bounds.max.x : bounds.min.x,
					plane.normal.y >= 0f ? bounds.max.y : bounds.min.y, plane.normal.z >= 0f ? bounds.max.z : bounds.min.z);
				if (plane.GetDistanceToPoint(farthest) < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;

		public abstract Bounds bounds { get; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		// The box's world bounds, from its corners.
		public override Bounds bounds
		{
			get
			{
				Vector3 low = transform.TransformPoint(center - size * 0.5f);
				Vector3 high = transform.TransformPoint(center + size * 0.5f);
				return new Bounds((low + high) * 0.5f, high - low);
			}
		}
	}

	public class Renderer : Component
	{
		public Bounds bounds;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public static class Physics
	{
		// The nearest hit of the enabled colliders on active GameObjects.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float nearest = float.PositiveInfinity;
			foreach (Collider collider in Object.FindObjectsOfType(typeof(Collider)) as Collider[])
			{
				float distance;
				if (collider.enabled && collider.bounds.IntersectRay(ray, out distance) && distance < nearest)
				{
					nearest = distance;
					hitInfo.point = ray.GetPoint(distance);
					hitInfo.collider = collider;
				}
			}
			return hitInfo.collider != null;
		}
	}

	// A GUI element drawn on a rectangle of the screen, in pixels from the bottom left.
	public class GUIElement : Behaviour
	{
		public Rect screenRect;

		public bool HitTest(Vector3 screenPosition)
		{
			return enabled && gameObject.activeInHierarchy && screenRect.Contains(screenPosition);
		}
	}
}
