// Stand-in of the promotion server that the kit's ServerConnector talks to: an HttpListener on
// 127.0.0.1 that answers the kit's POSTs from a data folder (promo.json and the resource files
// beside it) and serves those files. Each resource's url, size and md5 come from its file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PromoServer
{
	public sealed class PromoServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string dataFolder;

		/// <summary>The server's root url, e.g. http://127.0.0.1:5000; ServerConnector.address takes it.</summary>
		public string Address { get; }

		/// <summary>Each request's path, query and body, in the order received.</summary>
		public List<(string path, string query, string body)> Requests { get; } = new List<(string, string, string)>();

		/// <summary>Starts the server on the port given, or on a free one.</summary>
		public PromoServer(string dataFolder, int port = 0)
		{
			this.dataFolder = Path.GetFullPath(dataFolder);
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Address = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Address + "/");
			listener.Start();
			Task.Run(Listen);
		}

		public void Dispose() { listener.Close(); }

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				string path = context.Request.Url.AbsolutePath;
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				lock (Requests) Requests.Add((path, context.Request.Url.Query, body));
				if (context.Request.HttpMethod == "GET" && path.StartsWith("/res/"))
				{
					ServeFile(path.Substring("/res/".Length), response);
					return;
				}
				var query = context.Request.QueryString;
				JObject answer;
				if (string.IsNullOrEmpty(query["timestamp"]) || string.IsNullOrEmpty(query["sign"]) || string.IsNullOrEmpty(query["appkey"]))
					answer = new JObject { ["code"] = "1001", ["msg"] = "timestamp, sign and appkey are required" };
				else
					answer = Answer(path, JObject.Parse(body));
				if (answer == null)
				{
					response.StatusCode = 404;
					response.Close();
					return;
				}
				Write(response, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None)));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[PromoServer] " + e.Message);
				Write(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
			}
		}

		static void Write(HttpListenerResponse response, int status, string type, byte[] bytes)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		void ServeFile(string name, HttpListenerResponse response)
		{
			string file = Path.GetFullPath(Path.Combine(dataFolder, Uri.UnescapeDataString(name)));
			if (!file.StartsWith(dataFolder + Path.DirectorySeparatorChar) || !File.Exists(file))
			{
				Write(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
				return;
			}
			bool expired = Data().Descendants().OfType<JObject>().Any(r => (string)r["file"] == name && (bool?)r["expired"] == true);
			if (expired)
			{
				string xml = "<Error><Code>AccessDenied</Code><Message>Request has expired</Message><Expires>" + DateTime.UtcNow.AddDays(-1).ToString("R") + "</Expires></Error>";
				Write(response, 403, "application/xml", Encoding.UTF8.GetBytes(xml));
				return;
			}
			Write(response, 200, "application/octet-stream", File.ReadAllBytes(file));
		}

		JObject Data() { return JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "promo.json"))); }

		JObject Answer(string path, JObject request)
		{
			var data = Data();
			var answer = new JObject { ["code"] = "0000", ["msg"] = "success" };
			var types = Types(request["resource_type"]);
			switch (path)
			{
				case "/game/promote/enable":
					answer["enable_promote_other"] = data["enable_promote_other"];
					answer["account_url"] = data["account_url"];
					answer["game_url"] = data["game_url"];
					break;
				case "/game/promote/active/list":
					answer["inner_games"] = Games(data["inner_games"], types);
					answer["ext_games"] = Games(data["ext_games"], types);
					break;
				case "/game/promote/inactive/list":
					int page = int.Parse((string)request["page"]);
					int size = (int)data["page_size"];
					answer["games"] = Games(((JArray)data["inactive_games"]).Skip((page - 1) * size).Take(size), types);
					break;
				case "/game/resource/list":
					var all = new[] { "inner_games", "ext_games", "inactive_games" }.SelectMany(list => data[list]).ToList();
					var results = new JArray();
					foreach (var wanted in (JArray)request["game_ids"])
					{
						var game = all.FirstOrDefault(g => (string)g["game_id"] == (string)wanted["game_id"]);
						if (game != null) results.Add(Game(game, Types(wanted["resource_type"])));
					}
					answer["results"] = results;
					break;
				case "/statistic/game/start":
				case "/statistic/resource/show":
				case "/statistic/resource/click":
					Console.WriteLine("[PromoServer] " + path + " " + request.ToString(Newtonsoft.Json.Formatting.None));
					break;
				default:
					return null;
			}
			return answer;
		}

		static HashSet<int> Types(JToken list)
		{
			return list == null ? new HashSet<int>() : new HashSet<int>(list.Select(t => int.Parse((string)t)));
		}

		JArray Games(IEnumerable<JToken> games, HashSet<int> types)
		{
			return new JArray(games.Select(g => Game(g, types)));
		}

		/// <summary>The game with its resources cut to the types asked for (all when none are).</summary>
		JObject Game(JToken game, HashSet<int> types)
		{
			var result = (JObject)game.DeepClone();
			var resources = new JArray();
			foreach (var resource in (JArray)game["resources"])
			{
				if (types.Count > 0 && !types.Contains((int)resource["resource_type"])) continue;
				string file = (string)resource["file"];
				byte[] bytes = File.ReadAllBytes(Path.Combine(dataFolder, file));
				resources.Add(new JObject
				{
					["resource_id"] = resource["resource_id"],
					["resource_type"] = resource["resource_type"],
					["name"] = file,
					["size"] = bytes.Length.ToString(),
					["md5"] = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(),
					["url"] = Address + "/res/" + Uri.EscapeDataString(file),
				});
			}
			result["resources"] = resources;
			return result;
		}
	}
}
