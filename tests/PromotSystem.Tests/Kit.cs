using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PromotSystem;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PromotSystem.Tests
{
	/// <summary>
	/// One run of a game with the kit, as the example hosts it: a fresh engine and kit state, the
	/// server stand-in on a copy of its data, an Android player and its own cache folder.
	/// </summary>
	public sealed class Kit : IDisposable
	{
		/// <summary>
		/// Started in the constructor on dataFolder; ServerConnector.address is pointed at it, so
		/// requests go here unless a test changes that address.
		/// </summary>
		public readonly PromoServer.PromoServer server;
		public readonly string dataFolder;
		/// <summary>
		/// The folder where tests expect the kit's cache, under cacheRoot when one is given and
		/// otherwise under this run's root.
		/// </summary>
		public readonly string cacheFolder;
		/// <summary>
		/// Unique per run (a new Guid), so parallel leftovers or earlier runs never share data;
		/// Dispose deletes it.
		/// </summary>
		readonly string root;

		/// <summary>
		/// editData runs on the copied promo.json before the server starts. Pass the same cacheRoot
		/// to two Kits to let the second see the first one's cache.
		/// </summary>
		public Kit(Action<JObject> editData = null, string cacheRoot = null)
		{
			root = Path.Combine(Path.GetTempPath(), "promot-tests", Guid.NewGuid().ToString("N"));
			dataFolder = Path.Combine(root, "data");
			Directory.CreateDirectory(dataFolder);
			foreach (var file in Directory.GetFiles(StubData()))
			{
				File.Copy(file, Path.Combine(dataFolder, Path.GetFileName(file)));
			}
			if (editData != null)
			{
				EditData(editData);
			}
			// The kit's singletons and flags live in static fields, so they are cleared by
			// reflection; otherwise a manager or cache path from the previous test would carry
			// over.
			Host.Reset();
			SetStatic(typeof(PromotSystemManagers), "_instance", null);
			SetStatic(typeof(PromotSystemManagers), "firstInit", true);
			SetStatic(typeof(PromotCache), "_CachesDir", "");
			SetStatic(typeof(ServerConnector), "_inActioning", false);
			Application.platform = RuntimePlatform.Android;
			Application.isEditor = false;
			Application.identifier = "com.example.host";
			// The cache path is built from cacheRoot when given, so it stays the same across Kits
			// that share it.
			Application.temporaryCachePath = Path.Combine(cacheRoot ?? root, "Android", "data", "com.example.host", "cache");
			cacheFolder = Path.Combine(cacheRoot ?? root, "cachePromot");
			server = new PromoServer.PromoServer(dataFolder);
			ServerConnector.address = server.Address;
		}

		/// <summary>Edits the server stand-in's promo.json; it is read again on every request.</summary>
		public void EditData(Action<JObject> edit)
		{
			string file = Path.Combine(dataFolder, "promo.json");
			var data = JObject.Parse(File.ReadAllText(file));
			edit(data);
			File.WriteAllText(file, data.ToString());
		}

		/// <summary>
		/// GetField returns null for a misspelled or renamed field, which makes SetValue throw a
		/// NullReferenceException.
		/// </summary>
		static void SetStatic(Type type, string name, object value)
		{
			type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
		}

		/// <summary>
		/// Walks up from the test binary folder, for example bin/Debug/&lt;framework&gt;, until a
		/// folder holding stubs/PromoServer/data appears. It throws if the file system root is
		/// reached first.
		/// </summary>
		static string StubData()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string data = Path.Combine(dir.FullName, "stubs", "PromoServer", "data");
				if (Directory.Exists(data)) return data;
			}
			throw new DirectoryNotFoundException("stubs/PromoServer/data");
		}

		/// <summary>
		/// Calls Instance() on every read rather than caching the result.
		/// </summary>
		public PromotSystemManagers manager { get { return PromotSystemManagers.Instance(); } }

		/// <summary>Starts the kit and runs frames until its lists and first resources are in.</summary>
		public PromotSystemManagers Started()
		{
			var m = manager;
			Until(() => m.hasLoadPromotGameList && m.IsPromotBannerReady() && m.IsPromotInterstitialReady() && m.IsPromotVideoReady());
			return m;
		}

		public void Frames(int count, float deltaTime = 1f / 30f)
		{
			for (int i = 0; i < count; i++) Host.RunFrame(deltaTime);
		}

		/// <summary>
		/// Checks the condition before each frame, so a condition that already holds runs no frame.
		/// After maxFrames frames (300 frames at 1/30 s is ten simulated seconds) it checks one
		/// last time and fails the test.
		/// </summary>
		public void Until(Func<bool> done, int maxFrames = 300)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return;
				Host.RunFrame(1f / 30f);
			}
			Assert.True(done(), "not reached within " + maxFrames + " frames");
		}

		public List<string> Paths(string start = "/")
		{
			// Locked because the server records requests from its own thread. The filter is a
			// prefix, so "/game/promote/inactive" also matches "/game/promote/inactive/list".
			lock (server.Requests) return server.Requests.Select(r => r.path).Where(p => p.StartsWith(start)).ToList();
		}

		public List<JObject> Bodies(string path)
		{
			// Matches the path exactly and parses each body as JSON, so a request with a non-JSON
			// body makes this throw.
			lock (server.Requests) return server.Requests.Where(r => r.path == path).Select(r => JObject.Parse(r.body)).ToList();
		}

		public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

		public void Dispose()
		{
			Host.Reset();
			server.Dispose();
			// Only an IOException, for example a file still held open, is ignored; other errors
			// still fail the test.
			try { Directory.Delete(root, true); } catch (IOException) { }
		}
	}

	/// <summary>A server that answers every POST with one fixed answer, and counts them by path.</summary>
	public sealed class FixedAnswerServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string address;
		public readonly List<string> paths = new List<string>();

		public FixedAnswerServer(Func<string, (int status, string body)> answer)
		{
			// Binding to port 0 lets the OS choose a free loopback port. The probe is stopped so
			// that HttpListener can take that port.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add(address + "/");
			listener.Start();
			// Requests are answered one at a time on a background task until the listener stops.
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					// GetContextAsync throws once Dispose closes the listener, which ends the
					// loop.
					try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
					string path = context.Request.Url.AbsolutePath;
					// The path is recorded before the reply is written, so by the time the client
					// sees the answer, Count already includes that request.
					lock (paths) paths.Add(path);
					var (status, body) = answer(path);
					var bytes = Encoding.UTF8.GetBytes(body);
					context.Response.StatusCode = status;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
			});
		}

		public int Count(string path) { lock (paths) return paths.Count(p => p == path); }

		public void Dispose() { listener.Close(); }
	}
}
