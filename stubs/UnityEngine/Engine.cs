// Stand-in of the Unity engine: the frame loop, MonoBehaviour messages and coroutines, and the
// host calls (run a frame, reset, installed packages) that a host program makes in Unity's place.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>What the host (the example, a test) does in Unity's place.</summary>
	public static class Host
	{
		/// <summary>Package ids that the Android package manager stand-in reports as installed.</summary>
		public static readonly List<string> installedPackages = new List<string>();
		public static string lastOpenedUrl;

		/// <summary>Runs one frame that lasts deltaTime seconds.</summary>
		public static void RunFrame(float deltaTime = 1f / 30f) { Engine.RunFrame(deltaTime); }

		/// <summary>Destroys every object and sets the clock, the player and the scene back.</summary>
		public static void Reset()
		{
			foreach (var go in Engine.liveObjects.ToArray()) Engine.DestroyNow(go);
			Engine.liveObjects.Clear();
			Engine.destroyQueue.Clear();
			Engine.waiting.Clear();
			Time.Reset();
			Application.Reset();
			Screen.Reset();
			Input.deviceOrientation = DeviceOrientation.Portrait;
			SceneManagement.SceneManager.activeScene = "Main";
			installedPackages.Clear();
			lastOpenedUrl = null;
		}
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> liveObjects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Coroutine> waiting = new List<Coroutine>();
		static bool inFrame;
		static bool endOfFramePhase;

		internal static void Register(GameObject go)
		{
			liveObjects.Add(go);
			foreach (var c in go.components.ToArray()) Awaken(c);
		}

		/// <summary>Awake, then OnEnable, of a component of a live object that is active.</summary>
		internal static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.awoken || !mb.gameObject.activeInHierarchy) return;
			mb.awoken = true;
			Send(mb, "Awake");
			if (mb.isActiveAndEnabled) Send(mb, "OnEnable");
		}

		internal static void Enable(MonoBehaviour mb)
		{
			if (!mb.awoken) Awaken(mb);
			else Send(mb, "OnEnable");
		}

		internal static void Send(MonoBehaviour mb, string message)
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					// As Unity does, an exception in a message is logged and the frame goes on.
					try { m.Invoke(mb, null); }
					catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
					return;
				}
			}
		}

		internal static Dictionary<MonoBehaviour, bool> ActiveStates(GameObject go)
		{
			var states = new Dictionary<MonoBehaviour, bool>();
			if (!liveObjects.Contains(go.transform.root.gameObject)) return states;
			foreach (var child in go.transform.Subtree())
			{
				foreach (var mb in child.components.OfType<MonoBehaviour>()) states[mb] = mb.isActiveAndEnabled;
			}
			return states;
		}

		/// <summary>Sends OnEnable and OnDisable where activity changed; an object that goes inactive stops its coroutines.</summary>
		internal static void ApplyActivity(Dictionary<MonoBehaviour, bool> before)
		{
			foreach (var pair in before)
			{
				var mb = pair.Key;
				if (mb.destroyed) continue;
				bool now = mb.isActiveAndEnabled;
				if (!pair.Value && now) Enable(mb);
				else if (pair.Value && !now)
				{
					if (!mb.gameObject.activeInHierarchy) mb.StopAllCoroutines();
					Send(mb, "OnDisable");
				}
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj.pendingDestroy) return;
			obj.pendingDestroy = true;
			destroyQueue.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (var child in go.transform.Subtree().Reverse().ToArray())
				{
					foreach (var c in child.components.ToArray()) DestroyComponent(c);
					child.destroyed = true;
					liveObjects.Remove(child);
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			}
			else if (obj is Component c) DestroyComponent(c);
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				if (mb.isActiveAndEnabled) Send(mb, "OnDisable");
				if (mb.awoken) Send(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return liveObjects.ToArray().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
		}

		internal static void RunFrame(float deltaTime)
		{
			inFrame = true;
			endOfFramePhase = false;
			Time.Advance(deltaTime);
			try
			{
				foreach (var mb in Behaviours())
				{
					if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled)
					{
						mb.started = true;
						Send(mb, "Start");
					}
				}
				foreach (var mb in Behaviours())
				{
					if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
				}
				ResumeWaiting(false);
				endOfFramePhase = true;
				ResumeWaiting(true);
				while (destroyQueue.Count > 0)
				{
					var obj = destroyQueue[0];
					destroyQueue.RemoveAt(0);
					DestroyNow(obj);
				}
			}
			finally
			{
				inFrame = false;
				endOfFramePhase = false;
			}
		}

		static void ResumeWaiting(bool endOfFrame)
		{
			foreach (var co in waiting.ToArray())
			{
				if (co.stopped)
				{
					waiting.Remove(co);
					continue;
				}
				if ((co.waitingFor is WaitForEndOfFrame) != endOfFrame || co.resumeFrame > Time.frameCount) continue;
				if (co.waitingFor is WaitForSeconds && Time.time < co.resumeTime) continue;
				if (co.waitingFor is WWW www) www.WaitUntilDone();
				waiting.Remove(co);
				Step(co);
			}
		}

		/// <summary>Runs the coroutine to its next yield and files it by what it waits for.</summary>
		internal static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				more = false;
			}
			if (co.stopped) return;
			if (!more)
			{
				co.owner.coroutines.Remove(co);
				return;
			}
			co.waitingFor = co.routine.Current;
			co.resumeFrame = Time.frameCount + 1;
			if (co.waitingFor is WaitForEndOfFrame && inFrame && !endOfFramePhase) co.resumeFrame = Time.frameCount;
			if (co.waitingFor is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
			waiting.Add(co);
		}
	}
}
