// Stand-in of the Unity engine: objects, game objects, components and their lifetime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model: destroyed objects compare equal to null, game objects hold
	/// components, activation sends messages through Engine, and there are coroutines and a
	/// transform tree. Every game object here is given a RectTransform, unlike Unity, where a plain
	/// game object gets a Transform.
	/// </summary>
	public class Object
	{
		internal bool destroyed;
		internal bool pendingDestroy;
		string _name = "";
		public virtual string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return o is null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.QueueDestroy(obj); }
		/// <summary>
		/// Marks the root of the given object's tree, whereas Unity applies DontDestroyOnLoad only
		/// to root objects or their components and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in Engine.liveObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (typeof(T) == typeof(GameObject)) return go as T;
				var c = go.GetComponent(typeof(T));
				if (c != null) return c as T;
			}
			return null;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static Object Instantiate(Object original) { return Instantiate(original, null); }
		/// <summary>
		/// Only objects built from a prefab can be copied; any other object throws
		/// NotSupportedException. The copy is rebuilt from the prefab's JSON, so changes made to
		/// the source at run time are not carried over, unlike Unity, which clones the object's
		/// current state.
		/// </summary>
		public static Object Instantiate(Object original, Transform parent)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = Prefab.Copy(source, parent);
			if (original is GameObject) return copy;
			int index = source.components.IndexOf((Component)original);
			return copy.components[index];
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Prefab.Node source;
		internal bool isAsset;
		internal bool dontDestroyOnLoad;
		bool _activeSelf = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { Engine.Register(this); }
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			components.Add(new RectTransform { gameObject = this });
		}

		public GameObject gameObject { get { return this; } }
		public RectTransform transform { get { return (RectTransform)components[0]; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get { return _activeSelf && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			var before = Engine.ActiveStates(this);
			_activeSelf = value;
			Engine.ApplyActivity(before);
		}

		/// <summary>Sets the flag without messages, while a prefab is being built.</summary>
		internal void SetActiveSilently(bool value) { _activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (!isAsset && Engine.liveObjects.Contains(this)) Engine.Awaken(c);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public RectTransform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				bool wasActive = isActiveAndEnabled;
				_enabled = value;
				if (this is MonoBehaviour mb && Engine.liveObjects.Contains(gameObject))
				{
					if (!wasActive && isActiveAndEnabled) Engine.Enable(mb);
					else if (wasActive && !isActiveAndEnabled) Engine.Send(mb, "OnDisable");
				}
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool stopped;
		internal object waitingFor;
		internal int resumeFrame;
		internal float resumeTime;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>Runs the routine up to its first yield at once.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = this };
			coroutines.Add(co);
			Engine.Step(co);
			return co;
		}
		public void StopAllCoroutines()
		{
			foreach (var co in coroutines) co.stopped = true;
			coroutines.Clear();
		}
	}

	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent { get { return _parent; } set { SetParent(value); } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		/// <summary>
		/// worldPositionStays is ignored here, whereas Unity adjusts the local position, rotation
		/// and scale to keep the world pose when it is true.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var before = Engine.ActiveStates(gameObject);
			if (_parent != null) _parent.children.Remove(this);
			_parent = newParent;
			if (newParent != null) newParent.children.Add(this);
			Engine.ApplyActivity(before);
		}
		internal IEnumerable<GameObject> Subtree()
		{
			yield return gameObject;
			foreach (var child in children.ToArray())
			{
				foreach (var go in child.Subtree()) yield return go;
			}
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100, 100);

		Vector2 parentSize { get { return parent is RectTransform p ? p.rect.size : Vector2.zero; } }
		public Rect rect
		{
			get
			{
				var size = sizeDelta + Vector2.Scale(parentSize, anchorMax - anchorMin);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			var delta = sizeDelta;
			delta[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = delta;
		}
	}
}
