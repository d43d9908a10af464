// Stand-in for the Unity engine, not Unity itself: the objects of a scene (Object, GameObject,
// Component, Behaviour, MonoBehaviour, Transform), with only the members that the agent, the
// example game and the tests use, kept in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each Object joins one static list when it is built and leaves it when destroyed. The Find
	/// methods filter that list, and a component's activeness and tag come from the GameObject that
	/// holds it.
	/// </summary>
	public class Object
	{
		static int lastInstanceID;
		// Every object not destroyed, in the order of creation.
		internal static readonly List<Object> live = new List<Object>();
		readonly int instanceID = ++lastInstanceID;
		string objectName;
		internal bool destroyed;

		public Object()
		{
			live.Add(this);
		}
		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}
		public int GetInstanceID()
		{
			return instanceID;
		}
		// As in Unity, a destroyed object equals null and tests false.
		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return (ReferenceEquals(a, null) || a.destroyed) && (ReferenceEquals(b, null) || b.destroyed);
			}
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}
		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}
		public override int GetHashCode()
		{
			return instanceID;
		}
		internal virtual GameObject owner
		{
			get { return null; }
		}
		// Objects on active GameObjects only; the array's element type is the asked type.
		public static Object[] FindObjectsOfType(Type type)
		{
			return Collect(type, true);
		}
		// Objects of the scene, active or not.
		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return Collect(type, false);
		}
		static Object[] Collect(Type type, bool activeOnly)
		{
			List<Object> found = live.FindAll(o => type.IsInstanceOfType(o) && (!activeOnly || o.owner.activeInHierarchy));
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}
		public static void DontDestroyOnLoad(Object target)
		{
			target.owner.transform.root.gameObject.keptOnLoad = true;
		}
		/// <summary>
		/// Destruction happens at once in this stub, children and components included, where Unity
		/// waits until after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj)
			{
				obj.OnDestroy();
				obj.destroyed = true;
				live.Remove(obj);
			}
		}
		internal virtual void OnDestroy()
		{
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keptOnLoad;
		bool activeSelf = true;
		public string tag = "Untagged";
		public readonly Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}
		internal override GameObject owner
		{
			get { return this; }
		}
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		public T GetComponent<T>() where T : Component
		{
			return (T)components.Find(c => c is T);
		}
		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}
		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}
		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>
		/// Only a flag in this stub; Unity also sends OnEnable and OnDisable to the scripts it
		/// affects.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
		}
		public static GameObject Find(string name)
		{
			return Array.Find(FindObjectsOfType(typeof(GameObject)) as GameObject[], o => o.name == name);
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Array.FindAll(FindObjectsOfType(typeof(GameObject)) as GameObject[], o => o.tag == tag);
		}
		internal override void OnDestroy()
		{
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				Destroy(transform.GetChild(i).gameObject);
			}
			transform.parent = null;
			foreach (Component component in components.ToArray())
			{
				Destroy(component);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		internal override GameObject owner
		{
			get { return gameObject; }
		}
		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}
		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}
		public Transform transform
		{
			get { return gameObject.transform; }
		}
		public Collider collider
		{
			get { return gameObject.collider; }
		}
		public Renderer renderer
		{
			get { return gameObject.renderer; }
		}
		internal override void OnDestroy()
		{
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	// Application.RunFrame calls a script's Start once before its first Update, and Update every frame.
	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	// Translation and scale only, no rotation.
	public class Transform : Component
	{
		readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		// Like Unity, a new parent keeps the world position.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
				position = world;
			}
		}
		public int childCount
		{
			get { return children.Count; }
		}
		public Transform GetChild(int index)
		{
			return children[index];
		}
		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}
		public Vector3 position
		{
			get { return TransformPoint(Vector3.zero); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 inParent = localPosition + Vector3.Scale(localScale, point);
			return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
		}
		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}
		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			Vector3 offset = inParent - localPosition;
			return new Vector3(offset.x / localScale.x, offset.y / localScale.y, offset.z / localScale.z);
		}
	}
}
