// Stand-in of the Unity engine: WWW and the yield instructions, JsonUtility, textures and sprites,
// and the Android device's package manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StbImageSharp;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>GET, or POST when given a body, through HttpClient; "file:///" urls read the file.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		public string error { get; private set; }
		public string text { get; private set; } = "";
		public byte[] bytes { get; private set; } = new byte[0];
		public bool isDone { get { return task.IsCompleted; } }

		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData) { task = Run(url, postData); }

		async Task Run(string url, byte[] postData)
		{
			try
			{
				if (url.StartsWith("file:///"))
				{
					string path = url.Substring("file:///".Length);
					if (!path.StartsWith("/") && !Path.IsPathRooted(path)) path = "/" + path;
					bytes = await File.ReadAllBytesAsync(path);
				}
				else
				{
					var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (postData != null) request.Content = new ByteArrayContent(postData);
					using var response = await client.SendAsync(request);
					bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				bytes = new byte[0];
			}
			text = System.Text.Encoding.UTF8.GetString(bytes);
		}

		internal void WaitUntilDone() { task.Wait(); }
		public void Dispose() { }
	}

	/// <summary>Public and [SerializeField] fields only, enums as numbers, through Newtonsoft.Json.</summary>
	public static class JsonUtility
	{
		class FieldsOnly : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				return SerializedFields(objectType).Cast<MemberInfo>().ToList();
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsOnly(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			var fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType) && SerializedType(f.FieldType)) fields.Add(f);
				}
			}
			return fields;
		}

		// As Unity's serializer: a field of a plain class, or a list or array of one, is kept only
		// when that class is [Serializable].
		static bool SerializedType(Type type)
		{
			if (type.IsArray) type = type.GetElementType();
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) type = type.GetGenericArguments()[0];
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| type.Assembly == typeof(Object).Assembly || type.IsDefined(typeof(SerializableAttribute), false);
		}

		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			try
			{
				return JsonConvert.DeserializeObject(json, type, settings);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }
		/// <summary>
		/// format and mipChain are ignored here; Unity builds the texture with that format and with
		/// mipmaps when asked.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}
		/// <summary>Decodes PNG or JPG data and takes its size; false for data it can't decode.</summary>
		public bool LoadImage(byte[] data)
		{
			try
			{
				// Only the size is kept and no pixels are loaded, while Unity's LoadImage fills
				// the texture with the decoded image.
				var image = ImageResult.FromMemory(data);
				width = image.Width;
				height = image.Height;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// rect and pivot are ignored here; in Unity the sprite shows that part of the texture,
			// placed by the pivot.
			return new Sprite { texture = texture };
		}
	}

	/// <summary>Stand-in of the Android device: its activity and package manager, which knows the
	/// packages listed in Host.installedPackages. Off Android it throws, as off a device.</summary>
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;
		public AndroidJavaObject(string className)
		{
			if (Application.platform != RuntimePlatform.Android) throw new InvalidOperationException("No Java VM off an Android device");
			this.className = className;
		}
		public T Call<T>(string methodName, params object[] args)
		{
			object result = null;
			if (methodName == "getPackageManager") result = new AndroidJavaObject("android.content.pm.PackageManager");
			else if (methodName == "getLaunchIntentForPackage" && className == "android.content.pm.PackageManager")
				result = Host.installedPackages.Contains((string)args[0]) ? new AndroidJavaObject("android.content.Intent") : null;
			else throw new InvalidOperationException("No method " + methodName + " on " + className);
			return (T)result;
		}
		public T GetStatic<T>(string fieldName)
		{
			if (fieldName != "currentActivity") throw new InvalidOperationException("No field " + fieldName + " on " + className);
			return (T)(object)new AndroidJavaObject("android.app.Activity");
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
