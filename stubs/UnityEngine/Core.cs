// Stand-in of the Unity engine: value types, math, time, the player's settings, logging and attributes.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public float this[int index]
		{
			get { return index == 0 ? x : y; }
			set { if (index == 0) x = value; else y = value; }
		}
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 one { get { return new Vector2(1, 1); } }
		public static Vector2 up { get { return new Vector2(0, 1); } }
		public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator *(float d, Vector2 a) { return a * d; }
		/// <summary>
		/// Exact comparison here, whereas Unity's Vector2 == treats vectors within a very small
		/// distance as equal.
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector2 v && v == this; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 size { get { return new Vector2(width, height); } }
	}

	public static class Mathf
	{
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Abs(float value) { return Math.Abs(value); }
		/// <summary>As Unity's: the minimum is tested first, so min above max gives max.</summary>
		public static int Clamp(int value, int min, int max)
		{
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}
		public static float Clamp(float value, float min, float max)
		{
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		/// <summary>max is excluded, unless min equals it.</summary>
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		/// <summary>max is included.</summary>
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}

	/// <summary>The clock moves only with the host's frames.</summary>
	public static class Time
	{
		public static int frameCount { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float time { get; private set; }
		public static float unscaledTime { get { return time; } }
		/// <summary>
		/// Follows the host's frames here, as time does; in Unity realtimeSinceStartup is
		/// wall-clock time that runs on between frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		internal static void Advance(float delta)
		{
			frameCount++;
			deltaTime = delta;
			time += delta;
		}
		internal static void Reset() { frameCount = 0; deltaTime = 0; time = 0; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	/// <summary>The player's settings: the host sets them.</summary>
	public static class Application
	{
		public static bool isEditor { get; set; }
		public static RuntimePlatform platform { get; set; }
		public static string identifier { get; set; }
		public static string temporaryCachePath { get; set; }
		public static string streamingAssetsPath { get; set; }

		/// <summary>Writes the url to the console; Host.lastOpenedUrl keeps it.</summary>
		public static void OpenURL(string url)
		{
			// Nothing is opened here; Unity hands the url to the system to open.
			Host.lastOpenedUrl = url;
			Console.WriteLine("OpenURL: " + url);
		}

		internal static void Reset()
		{
			isEditor = true;
			platform = RuntimePlatform.LinuxEditor;
			identifier = "com.example.game";
			temporaryCachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityPlayer", "cache");
			streamingAssetsPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityPlayer", "StreamingAssets");
		}
		static Application() { Reset(); }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public static class Screen
	{
		static ScreenOrientation current = ScreenOrientation.Portrait;
		public static int width { get; set; }
		public static int height { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		/// <summary>Rotation to AutoRotation leaves the screen as it is; a fixed one turns it at once.</summary>
		public static ScreenOrientation orientation
		{
			get { return current; }
			set
			{
				if (value == ScreenOrientation.AutoRotation || value == ScreenOrientation.Unknown) return;
				bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
				if (landscape != (width > height))
				{
					int w = width;
					width = height;
					height = w;
				}
				current = value;
			}
		}

		internal static void Reset()
		{
			width = 1080;
			height = 1920;
			current = ScreenOrientation.Portrait;
			autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
		}
		static Screen() { Reset(); }
	}

	public static class Input
	{
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
	}

	public static class SystemInfo
	{
		/// <summary>Stable for the machine.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				// A hash of the machine and user names here; on a device Unity gives an id of the
				// device.
				var bytes = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(bytes).ToLowerInvariant();
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		/// <summary>
		/// The context object is ignored here; in Unity it picks out that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message, Object context) { Console.Error.WriteLine(message); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;
		public ContextMenu(string itemName) { menuItem = itemName; }
	}
}
