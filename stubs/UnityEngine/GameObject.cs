// Stand-in for UnityEngine (engine): GameObject with components, tags, activation and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroy;
		internal bool m_isAsset;
		internal bool m_registered;
		Transform m_transform;

		/// <summary>
		/// Any string can be assigned here, while Unity throws when the tag is not defined in its
		/// tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register) Engine.Register(new List<GameObject> { this });
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			Engine.ActivationChanged(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponentInChildren<T>() where T : Component { return m_transform.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return m_transform.GetComponentsInChildren<T>(false); }

		// Unity 4 shortcuts
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return Ensure<Renderer, MeshRenderer>(); } }
		public AudioSource audio { get { return Ensure<AudioSource, AudioSource>(); } }
		public Animation animation { get { return Ensure<Animation, Animation>(); } }
		public ParticleSystem particleSystem { get { return Ensure<ParticleSystem, ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return Ensure<ParticleEmitter, ParticleEmitter>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }

		/// <summary>
		/// Adds the component when it is missing, so renderer, audio, animation, particleSystem and
		/// particleEmitter do not give null on a live object here, unlike the Unity 4 shortcuts,
		/// which give null.
		/// </summary>
		T Ensure<T, TNew>() where T : Component where TNew : T
		{
			T c = GetComponent<T>();
			if (c == null && !m_destroyed) c = AddComponent<TNew>();
			return c;
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			if (rooted) name = name.Substring(1);
			string[] parts = name.Split('/');
			foreach (GameObject go in Engine.LiveObjects()) {
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				// match the path upwards
				Transform t = go.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0; i--) {
					t = t.m_parent;
					if (t == null || t.name != parts[i]) { ok = false; break; }
				}
				if (ok && (!rooted || t.m_parent == null)) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Engine.LiveObjects())
				if (go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			MeshFilter mf = go.AddComponent<MeshFilter>();
			if (type == PrimitiveType.Quad) mf.mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else go.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0);
			return go;
		}
	}
}
