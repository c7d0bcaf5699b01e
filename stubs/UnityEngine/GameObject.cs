// Stand-in for the Unity 4 engine's UnityEngine.GameObject: sends Awake / OnEnable / OnDisable as it becomes active or not.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject : Object
	{
		// Every GameObject not yet destroyed, in creation order.
		internal static readonly List<GameObject> live = new List<GameObject>();

		// The components, the Transform always first.
		internal readonly List<Component> components = new List<Component>();

		internal bool m_activeSelf = true;

		// A loaded prefab (Resources): not in the scene, gets no messages, copied by Instantiate.
		internal bool isTemplate;

		// Kept across scene loads (DontDestroyOnLoad on it or one of its components).
		internal bool keptOnLoad;

		// While above zero (a scene or a view being set up), Awake / OnEnable wait for the end of the setup.
		internal static int setupDepth;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Link(new Transform());
			live.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transform.parent;
				return m_activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (!was && activeInHierarchy) Awaken();
			else if (was && !activeInHierarchy) Deactivate();
		}

		// Awake and OnEnable to the behaviours of this object and its children that are active.
		internal void Awaken()
		{
			if (setupDepth > 0 || isTemplate || isDestroyed || !activeInHierarchy) return;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour) ((MonoBehaviour)c).Wake();
			foreach (Transform child in transform) child.gameObject.Awaken();
		}

		// OnDisable to the behaviours of this object and its children, whose coroutines stop.
		void Deactivate()
		{
			foreach (Component c in components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				mb.Sleep();
				mb.StopAll();
			}
			foreach (Transform child in transform) child.gameObject.Deactivate();
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		// Unity 4 shortcuts.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		internal Component Link(Component c)
		{
			c.m_gameObject = this;
			components.Add(c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			Component c = Link((Component)Activator.CreateInstance(componentType, true));
			if (c is MonoBehaviour && setupDepth == 0 && !isTemplate) ((MonoBehaviour)c).Wake();
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) found.Add(c);
			return found.ToArray();
		}

		public T[] GetComponents<T>() where T : Component
		{
			return Array.ConvertAll(GetComponents(typeof(T)), c => (T)c);
		}

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in transform) {
				c = child.gameObject.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (Transform child in transform)
				child.gameObject.CollectInChildren(type, includeInactive, found);
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		// Calls the method of that name (public or not, with no argument or one) on every MonoBehaviour of the object.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// No check is made that the object is active, so an inactive object's behaviours get
			// the call too, whereas Unity sends no messages to inactive objects.
			bool received = false;
			foreach (Component c in components.ToArray()) {
				if (!(c is MonoBehaviour)) continue;
				MethodInfo m = MonoBehaviour.FindMethod(c.GetType(), methodName);
				if (m == null) continue;
				received = true;
				try {
					m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
				} catch (TargetInvocationException e) {
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in live) {
				if (!go.activeInHierarchy) continue;
				if (slash < 0) {
					if (go.name == first) return go;
				} else if (go.name == first && go.transform.parent == null) {
					Transform t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// A tag that was never defined just finds nothing here, whereas Unity throws a
		/// UnityException for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return live.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}

		// A loaded prefab's object: out of the scene.
		internal static GameObject NewTemplate(string name)
		{
			GameObject go = new GameObject(name);
			live.Remove(go);
			go.isTemplate = true;
			return go;
		}

		// OnDisable and OnDestroy to its behaviours and its children's, then gone.
		internal override void DestroyNow()
		{
			if (isDestroyed) return;
			foreach (Transform child in transform) child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour) ((MonoBehaviour)c).Finish();
			transform.SetParent(null, false);
			foreach (Component c in components) c.isDestroyed = true;
			base.DestroyNow();
			live.Remove(this);
		}
	}
}
