// Stand-in of the Unity engine: Resources.Load of the kit's prefabs (src/Resources/NAME.json in the
// output folder) and Instantiate, which builds a fresh copy of an object's subtree from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Loads the kit's prefabs from JSON files beside the program instead of Unity assets, and
	/// builds object trees from them: fields are filled first, then Awake and OnEnable are sent.
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// Each call parses the file again and builds a new asset object, whereas Unity returns the
		/// same loaded asset for repeated loads of one path.
		/// </summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file)) return null;
			var node = JObject.Parse(File.ReadAllText(file));
			return Prefab.Build(node, null, true);
		}
	}

	internal static class Prefab
	{
		internal class Node
		{
			public JObject json;
		}

		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		static Type ComponentType(string name)
		{
			if (!componentTypes.TryGetValue(name, out var type))
			{
				type = AppDomain.CurrentDomain.GetAssemblies()
					.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
				componentTypes[name] = type ?? throw new InvalidOperationException("Unknown component type " + name);
			}
			return type;
		}

		internal static GameObject Copy(GameObject source, Transform parent)
		{
			if (source.source == null) throw new NotSupportedException("Only objects built from a prefab can be instantiated here.");
			return Build(source.source.json, parent, false);
		}

		/// <summary>Builds the object tree, sets the fields, then brings it to life (Awake, OnEnable).</summary>
		internal static GameObject Build(JObject json, Transform parent, bool asset)
		{
			var built = new List<(GameObject go, List<(Component, JObject)> fields)>();
			var root = Create(json, built);
			foreach (var (go, fields) in built)
			{
				foreach (var (component, values) in fields) Fill(component, values, go);
			}
			if (parent != null)
			{
				root.transform._parent = parent;
				parent.children.Add(root.transform);
			}
			if (!asset)
			{
				foreach (var (go, _) in built)
				{
					go.isAsset = false;
					Engine.liveObjects.Add(go);
				}
				foreach (var (go, _) in built)
				{
					foreach (var c in go.components) Engine.Awaken(c);
				}
			}
			return root;
		}

		static GameObject Create(JObject json, List<(GameObject, List<(Component, JObject)>)> built)
		{
			var go = new GameObject((string)json["name"] ?? "GameObject", true) { source = new Node { json = json } };
			go.SetActiveSilently(json["active"] == null || (bool)json["active"]);
			var fields = new List<(Component, JObject)>();
			built.Add((go, fields));
			foreach (var spec in (JArray)json["components"] ?? new JArray())
			{
				string type = (string)spec["type"];
				Component c = go.transform;
				if (type != "RectTransform")
				{
					c = (Component)Activator.CreateInstance(ComponentType(type), true);
					c.gameObject = go;
					go.components.Add(c);
				}
				if (spec["fields"] is JObject values) fields.Add((c, values));
			}
			foreach (JObject child in (JArray)json["children"] ?? new JArray())
			{
				var childGo = Create(child, built);
				childGo.transform._parent = go.transform;
				go.transform.children.Add(childGo.transform);
			}
			return go;
		}

		static void Fill(object target, JObject fields, GameObject owner)
		{
			var serialized = JsonUtility.SerializedFields(target.GetType()).ToList();
			foreach (var prop in fields.Properties())
			{
				var field = serialized.FirstOrDefault(f => f.Name == prop.Name)
					?? throw new InvalidOperationException(target.GetType().Name + " has no serialized field " + prop.Name);
				field.SetValue(target, Value(field.FieldType, prop.Value, owner, field.GetValue(target)));
			}
		}

		static object Value(Type type, JToken token, GameObject owner, object current)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (token.Type == JTokenType.Null) return null;
				var t = string.IsNullOrEmpty((string)token) ? owner.transform : owner.transform.Find((string)token)
					?? throw new InvalidOperationException("No object " + token + " below " + owner.name);
				return type == typeof(GameObject) ? t.gameObject : t.gameObject.GetComponent(type);
			}
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (var item in (JArray)token) list.Add(Value(element, item, owner, null));
				if (!type.IsArray) return list;
				var array = Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			if (token is JObject obj && type.IsClass && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type))
			{
				var value = current ?? Activator.CreateInstance(type, true);
				Fill(value, obj, owner);
				return value;
			}
			return JsonUtility.FromJson(token.ToString(Newtonsoft.Json.Formatting.None), type);
		}
	}
}
