// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, Transform and the
// behaviour base classes): a plain scene graph that the host's frame loop in Engine drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Object, this class does not overload ==, so a destroyed object still compares
	/// unequal to null.
	/// </summary>
	public class Object
	{
		string name_;

		public virtual string name { get { return name_; } set { name_ = value; } }

		internal bool destroyed;

		/// <summary>
		/// Destruction happens at once, inside this call; Unity defers Destroy to the end of the
		/// current frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj == null || obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.DestroyTree();
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				Engine.roots.Remove(go);
				return;
			}
			Component c = obj as Component;
			if (c != null && c.gameObject != null)
			{
				c.gameObject.components.Remove(c);
				c.DestroyComponent();
				return;
			}
			obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null && obj is Component) go = ((Component)obj).gameObject;
			if (go == null) return;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			if (go == null) return original.CloneObject();
			GameObject clone = go.CloneTree(null);
			clone.name = go.name + "(Clone)";
			Engine.roots.Add(clone);
			if (UI.AssetBridge.Parse != null) UI.AssetBridge.Parse(clone);
			return clone;
		}

		internal virtual Object CloneObject()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		internal bool keepOnLoad;

		public string tag = "Untagged";

		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject gameObject { get { return this; } }

		public GameObject(string name) : this(name, false, true) { }

		internal GameObject(string name, bool rect, bool inScene)
		{
			this.name = name;
			Transform t = rect ? new RectTransform() : new Transform();
			t.gameObject = this;
			components.Add(t);
			if (inScene) Engine.roots.Add(this);
		}

		public bool activeSelf { get { return activeSelf_; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelf_) return false;
				Transform p = transform.parent;
				return p == null ? Engine.roots.Contains(this) : p.gameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// Only the flag changes here: no OnEnable or OnDisable runs. A behaviour on an inactive
		/// object has already had Awake, which Unity would hold back until activation.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf_ = value;
		}

		public T AddComponent<T>() where T : Component
		{
			if (typeof(T) == typeof(RectTransform))
			{
				if (!(transform is RectTransform)) ReplaceTransform(new RectTransform());
				return (T)(Component)transform;
			}
			Component c = (Component)Activator.CreateInstance(typeof(T), true);
			c.gameObject = this;
			components.Add(c);
			c.OnAdded();
			return (T)c;
		}

		internal void ReplaceTransform(Transform t)
		{
			Transform old = transform;
			t.gameObject = this;
			t.parent_ = old.parent_;
			t.children = old.children;
			t.localScale = old.localScale;
			if (old.parent_ != null) old.parent_.children[old.parent_.children.IndexOf(old)] = t;
			components[0] = t;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
			{
				T t = c as T;
				if (t != null) return t;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			List<T> list = new List<T>();
			CollectComponents(list, includeInactive);
			return list.ToArray();
		}

		void CollectComponents<T>(List<T> list, bool includeInactive) where T : class
		{
			if (!includeInactive && !activeSelf_) return;
			foreach (Component c in components)
			{
				T t = c as T;
				if (t != null) list.Add(t);
			}
			foreach (Transform child in transform.children) child.gameObject.CollectComponents(list, includeInactive);
		}

		/// <summary>The first active object in the scene with this name.</summary>
		public static GameObject Find(string name)
		{
			// Unlike Unity's GameObject.Find, a name holding '/' is not taken as a path here,
			// because each object's name is compared whole.
			foreach (GameObject root in Engine.roots.ToArray())
			{
				GameObject found = root.FindInTree(name);
				if (found != null) return found;
			}
			return null;
		}

		GameObject FindInTree(string name)
		{
			if (!activeSelf_ || destroyed) return null;
			if (this.name == name) return this;
			foreach (Transform child in transform.children)
			{
				GameObject found = child.gameObject.FindInTree(name);
				if (found != null) return found;
			}
			return null;
		}

		internal void DestroyTree()
		{
			if (destroyed) return;
			destroyed = true;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
			foreach (Component c in components.ToArray()) c.DestroyComponent();
		}

		internal GameObject CloneTree(Transform parent)
		{
			GameObject clone = (GameObject)MemberwiseClone();
			clone.components = new List<Component>();
			clone.keepOnLoad = false;
			foreach (Component c in components)
			{
				// This is a shallow copy, so list and array fields are shared with the original,
				// and references into the original tree are not redirected to their clones;
				// Unity's Instantiate does both.
				Component cc = (Component)c.CloneObject();
				cc.gameObject = clone;
				clone.components.Add(cc);
			}
			Transform t = clone.transform;
			t.parent_ = parent;
			t.children = new List<Transform>();
			foreach (Transform child in transform.children) t.children.Add(child.gameObject.CloneTree(t).transform);
			foreach (Component c in clone.components) c.OnAdded();
			return clone;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		internal virtual void OnAdded() { }

		internal virtual void DestroyComponent()
		{
			destroyed = true;
		}

		internal override Object CloneObject()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class Transform : Component
	{
		internal Transform parent_;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent
		{
			get { return parent_; }
		}

		/// <summary>
		/// worldPositionStays is ignored, and no position is kept.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			if (parent_ != null) parent_.children.Remove(this);
			else Engine.roots.Remove(gameObject);
			parent_ = parent;
			if (parent != null) parent.children.Add(this);
			else Engine.roots.Add(gameObject);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>A direct child by name, or a path of names such as "A/B".</summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.gameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// This is a plain field, so changing it calls no OnEnable or OnDisable, which Unity's
		/// enabled property does.
		/// </summary>
		public bool enabled = true;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize;
		public bool orthographic;
		public Color backgroundColor;
		public CameraClearFlags clearFlags;
		public float depth;
		public float nearClipPlane;
		public float farClipPlane;
	}

	public class Coroutine
	{
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitFor;
		internal int frame;
		internal bool finished;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		internal override void OnAdded()
		{
			started = false;
			coroutines = new List<Coroutine>();
			Engine.behaviours.Add(this);
			Invoke("Awake");
		}

		internal override void DestroyComponent()
		{
			if (destroyed) return;
			destroyed = true;
			Engine.behaviours.Remove(this);
			coroutines.Clear();
			Invoke("OnDestroy");
		}

		internal void Invoke(string method)
		{
			MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m == null) return;
			try
			{
				m.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		/// <summary>Runs the routine up to its first yield at once, like the engine.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = this;
			co.stack.Push(routine);
			coroutines.Add(co);
			Engine.Step(co);
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			routine.finished = true;
			coroutines.Remove(routine);
		}
	}
}
