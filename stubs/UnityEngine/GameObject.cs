// Stand-in for UnityEngine.GameObject (Unity engine, not available here): components, tags, layers,
// AddComponent with [RequireComponent] and Awake/OnEnable, GetComponent(s), SendMessage and the Unity 4 shortcuts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isPrefab;
		internal bool keepOnLoad;
		bool active = true;

		/// <summary>
		/// Any string is accepted as a tag in this stub, while Unity throws when a tag that is not
		/// defined in its tag manager is set.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			if (!prefab)
				Host.Scene.Add(this);
			transform = (Transform)AddComponent(typeof(Transform));
		}

		public bool activeInHierarchy
		{
			get { return active && !isPrefab && (transform == null || transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == active)
				return;
			active = value;
			foreach (Behaviour b in GetComponentsInChildren<Behaviour>(true))
				if (b.enabled && b.awoken)
					Host.Send(b, value ? "OnEnable" : "OnDisable");
			if (value)
				foreach (Component c in GetComponentsInChildren<Component>(true))
					Host.Wake(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && GetComponent(needed) == null)
						AddComponent(needed);
			var c = (Component)Activator.CreateInstance(type, true);
			Host.Serialize(c);
			c.go = this;
			components.Add(c);
			Host.Wake(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c && c is T).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			if (includeInactive || activeInHierarchy || isPrefab)
			{
				found.AddRange(GetComponents<T>());
				foreach (Transform child in transform.children)
					found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
			}
			return found.ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour)
					Host.Send(c, methodName, value);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined simply gives null in this stub, unlike Unity, which throws
			// for an undefined tag.
			return Host.Scene.FirstOrDefault(go => go && go.tag == tag && go.activeInHierarchy);
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}
}
