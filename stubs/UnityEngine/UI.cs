// Stand-in of the Unity engine: the UI components, events and scenes that the kit uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	/// <summary>
	/// Imitates the Unity UI components, events and scene manager that the kit uses.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		/// <summary>
		/// Unlike Unity, no persistent listeners set in the inspector are called.
		/// </summary>
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800, 600);
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class Scrollbar : MonoBehaviour
	{
		[Serializable]
		public class ScrollEvent : Events.UnityEvent<float> { }

		[SerializeField]
		float m_Value;
		public ScrollEvent onValueChanged = new ScrollEvent();

		/// <summary>Setting a new value raises onValueChanged, as a drag does.</summary>
		public float value
		{
			get { return m_Value; }
			set
			{
				value = Mathf.Clamp(value, 0f, 1f);
				if (m_Value == value) return;
				m_Value = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		internal static string activeScene = "Main";
		public static Scene GetActiveScene() { return new Scene { name = activeScene }; }

		/// <summary>Destroys the objects that are not kept across loads, and makes the scene active.</summary>
		public static void LoadScene(string sceneName)
		{
			// Destroys the objects at once, while Unity loads the new scene in the next frame.
			foreach (var go in Engine.liveObjects.ToArray())
			{
				if (go.transform.parent == null && !go.dontDestroyOnLoad) Engine.DestroyNow(go);
			}
			activeScene = sceneName;
		}
	}
}
