/*
 * Drives the kit from its start against the stub server, or against FixedAnswerServer, and checks
 * the requests it sends. The order checked is the enable flag first, then the start statistic, the
 * promoted list and the first unpromoted page. Other tests cover the millisecond timestamp,
 * platform reporting, resource md5 checks with caching and reuse, and the cap on parallel
 * downloads. Further cases are the retry of failed resources, the reset after expired URLs, cache
 * trimming at start, promotion turned off, and retry limits for the flag and the list. Game and
 * Resource let a test edit the server data before or during a run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using PromotSystem;
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
	public class StartTests
	{
		/// <summary>
		/// Searches every nested object of promo.json, so a game is found whichever list holds it;
		/// First throws if no game has that id.
		/// </summary>
		public static JObject Game(JObject data, string id)
		{
			return data.Descendants().OfType<JObject>().First(g => (string)g["game_id"] == id);
		}

		/// <summary>
		/// The resource type is compared as an integer, as it is stored in the JSON.
		/// </summary>
		public static JObject Resource(JObject data, string id, PromotResourceType type)
		{
			return (JObject)Game(data, id)["resources"].First(r => (int)r["resource_type"] == (int)type);
		}

		[Fact]
		public void Start_asks_the_flag_sends_the_start_event_then_fetches_promoted_list_and_first_unpromoted_page()
		{
			using var kit = new Kit();
			var manager = kit.manager;
			Assert.Equal("PromotSystemManagers", manager.gameObject.name);
			// Prefix matches: one request under "/game/promote/inactive" and one under
			// "/statistic" mean the first page and the start event have both been sent.
			kit.Until(() => kit.Paths("/game/promote/inactive").Count == 1 && kit.Paths("/statistic").Count == 1);
			var paths = kit.Paths();
			Assert.Equal("/game/promote/enable", paths[0]);
			Assert.True(paths.IndexOf("/game/promote/active/list") < paths.IndexOf("/game/promote/inactive/list"));
			Assert.Contains("/statistic/game/start", paths);
			// The promoted list asks for types 0 to 5, and the unpromoted page only for type 6.
			Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, kit.Bodies("/game/promote/active/list")[0]["resource_type"].Select(t => (string)t));
			var page = kit.Bodies("/game/promote/inactive/list")[0];
			Assert.Equal("1", (string)page["page"]);
			Assert.Equal(new[] { "6" }, page["resource_type"].Select(t => (string)t));
			Assert.Equal(3, manager.promotGamesCount);
		}

		[Fact]
		public void Every_request_carries_the_current_time_in_milliseconds()
		{
			using var kit = new Kit();
			var manager = kit.manager;
			kit.Until(() => kit.Paths("/game/promote/enable").Count == 1);
			string query = kit.server.Requests.First(r => r.path == "/game/promote/enable").query;
			// Expects timestamp to be the first query parameter, so the query reads
			// "?timestamp=<ms>&…".
			long stamp = long.Parse(query.Split('&')[0].Substring("?timestamp=".Length));
			// The stamp must fall within the minute before the check.
			Assert.InRange(stamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
		}

		[Fact]
		public void An_iPhone_player_reports_iOS()
		{
			using var kit = new Kit();
			// Set after the Kit constructor's Android default but before the manager is first
			// read, so the manager starts as an iPhone player.
			Application.platform = RuntimePlatform.IPhonePlayer;
			Assert.Equal(PromotPlatformType.IOS, kit.manager.platform);
			kit.Until(() => kit.Paths("/game/promote/enable").Count == 1);
			Assert.Equal("1", (string)kit.Bodies("/game/promote/enable")[0]["platform"]);
		}

		[Fact]
		public void Resources_are_md5_checked_cached_and_later_read_from_the_cache()
		{
			// Both Kits below use this cache root; it is deleted here because each Kit's Dispose
			// removes only its own root.
			string cacheRoot = Path.Combine(Path.GetTempPath(), "promot-tests", Guid.NewGuid().ToString("N"));
			try
			{
				using (var first = new Kit(cacheRoot: cacheRoot))
				{
					var manager = first.Started();
					Assert.Contains("/res/banner.png", first.Paths("/res/"));
					// The downloaded banner is cached byte for byte.
					Assert.Equal(File.ReadAllBytes(Path.Combine(first.dataFolder, "banner.png")), File.ReadAllBytes(Path.Combine(first.cacheFolder, "5_g1-5.png")));
					// A new md5 for the same resource resets its loader and destroys the old picture.
					var info = manager.GetPromotBannerInfo().GetResource(PromotResourceType.Banner, true);
					// The sprite of the current loader is kept in order to check it after the
					// reset.
					var sprite = manager.GetResourceLoader(false, info).GetSprite();
					manager.GetResourceLoader(false, new PromotResponseBodyResourceInfo { resource_id = info.resource_id, resource_type = info.resource_type, url = info.url, md5 = "changed" });
					first.Frames(1);
					// The reference is still held, so == null reports a destroyed object rather
					// than a null reference, and reading texture does not throw.
					Assert.True(sprite == null && sprite.texture == null);
				}
				using var second = new Kit(cacheRoot: cacheRoot);
				// A second run on the same cache becomes ready without downloading the banner
				// again.
				Assert.True(second.Started().IsPromotBannerReady());
				Assert.DoesNotContain("/res/banner.png", second.Paths("/res/"));
			}
			finally
			{
				Directory.Delete(cacheRoot, true);
			}
		}

		/// <summary>The count once it has reached at least the expected value (or 5 s passed), and a while after.</summary>
		static int Settled(Func<int> count, int expected)
		{
			// Requests are recorded on the server's thread, so this waits in real time rather than
			// in frames. The extra 300 ms would reveal requests beyond the expected count.
			SpinWait.SpinUntil(() => count() >= expected, 5000);
			Thread.Sleep(300);
			return count();
		}

		[Fact]
		public void At_most_maxResourceLoading_resources_load_at_once_and_the_rest_wait()
		{
			using var kit = new Kit();
			var manager = kit.manager;
			kit.Until(() => manager.promotGamesCount > 0);
			// Banner of three games, interstitial, full-screen and video of one: six, five at once.
			Assert.Equal(5, Settled(() => kit.Paths("/res/").Count, 5));
			// One more frame lets the waiting sixth resource start.
			kit.Frames(1);
			Assert.Equal(6, Settled(() => kit.Paths("/res/").Count, 6));
		}

		[Fact]
		public void A_failed_resource_of_a_shown_item_is_retried_after_failReconnectDelay()
		{
			using var kit = new Kit(data =>
			{
				// g1's icon is moved to its own file and marked expired, so only that icon fails.
				Resource(data, "g1", PromotResourceType.Icon)["file"] = "icon-g1.png";
				Resource(data, "g1", PromotResourceType.Icon)["expired"] = true;
			});
			// The file must exist for the later request to succeed once expired is cleared.
			File.Copy(Path.Combine(kit.dataFolder, "icon.png"), Path.Combine(kit.dataFolder, "icon-g1.png"));
			var manager = kit.Started();
			manager.OpenPromotMoreGames(false);
			kit.Frames(2);
			Assert.Single(kit.Paths("/res/icon-g1.png"));
			kit.EditData(data => Resource(data, "g1", PromotResourceType.Icon)["expired"] = false);
			// Nine one-second frames bring no retry; the next three do, so the delay ends between
			// nine and twelve seconds after the failure.
			kit.Frames(9, 1f);
			Assert.Single(kit.Paths("/res/icon-g1.png"));
			kit.Frames(3, 1f);
			Assert.Equal(2, kit.Paths("/res/icon-g1.png").Count);
			var item = Kit.Find<PromotScrollList>().items.First(i => i.gameInfo.game_id == "g1");
			// One frame lets the reloaded picture reach the item's image.
			kit.Frames(1);
			Assert.NotNull(item.imageInfos[0].image.sprite);
		}

		[Fact]
		public void Expired_resource_urls_reset_the_lists_once_maxExpiresResourceUrlCount_is_reached()
		{
			// The three promoted games share banner.png, so all three banner urls have expired. The
			// soft reset keeps the flag and fetches the list again; once the file is served, the games are back.
			using var kit = new Kit(data => Resource(data, "g1", PromotResourceType.Banner)["expired"] = true);
			var manager = kit.manager;
			// Two requests under "/game/promote/active" show that the list was fetched again after
			// the reset.
			kit.Until(() => kit.Paths("/game/promote/active").Count >= 2);
			// The soft reset does not ask for the flag again.
			Assert.Single(kit.Paths("/game/promote/enable"));
			kit.EditData(data => Resource(data, "g1", PromotResourceType.Banner)["expired"] = false);
			kit.Until(() => manager.promotGamesCount == 3 && manager.IsPromotBannerReady());
			// The reset stopped an unpromoted page in flight; the list is fetched again all the same.
			var owner = new GameObject("List");
			// Each pass makes a new request from index 0 until one is done.
			kit.Until(() => manager.GetUnPromotGameInfos(owner, games => { }, 0).isDone);
		}

		[Fact]
		public void Init_trims_the_cache_to_the_newest_videos_and_images_apart()
		{
			using var kit = new Kit();
			// Twelve one-byte videos get write times a minute apart, so v0 is the oldest; five
			// images are also written.
			Directory.CreateDirectory(kit.cacheFolder);
			var start = DateTime.Now.AddHours(-1);
			for (int i = 0; i < 12; i++)
			{
				string file = Path.Combine(kit.cacheFolder, "4_v" + i + ".mp4");
				File.WriteAllBytes(file, new byte[1]);
				File.SetLastWriteTime(file, start.AddMinutes(i));
			}
			for (int i = 0; i < 5; i++)
			{
				File.WriteAllBytes(Path.Combine(kit.cacheFolder, "0_i" + i + ".png"), new byte[1]);
			}
			var manager = kit.manager;
			// The trim runs when the manager starts; one frame is enough.
			kit.Frames(1);
			var left = Directory.GetFiles(kit.cacheFolder).Select(Path.GetFileName).ToList();
			// The two oldest videos, v0 and v1, are removed and the newest ten are kept; none of
			// the images is touched.
			Assert.Equal(Enumerable.Range(2, 10).Select(i => "4_v" + i + ".mp4").OrderBy(n => n), left.Where(n => n.StartsWith("4_")).OrderBy(n => n));
			Assert.Equal(5, left.Count(n => n.StartsWith("0_")));
		}

		[Fact]
		public void With_promotion_off_nothing_is_shown_and_no_list_is_fetched()
		{
			using var kit = new Kit(data => data["enable_promote_other"] = false);
			var manager = kit.manager;
			// The start statistic is still sent with promotion off.
			kit.Until(() => kit.Paths("/statistic/game/start").Count == 1);
			kit.Frames(30);
			manager.ShowBannerAd(new PromotBannerShowOptions());
			manager.ShowInterstitialAds();
			manager.ShowFullScreenInterstitialAds();
			kit.Frames(30);
			// Neither list is requested, and none of the show calls puts anything on screen.
			Assert.Empty(kit.Paths("/game/promote/active"));
			Assert.Empty(kit.Paths("/game/promote/inactive"));
			Assert.False(Kit.Find<PromotBanner>() != null);
			Assert.False(PromotSystemManagers.IsInShowingBanner());
			Assert.False(manager.InShowingInterstitalTypePromotItem);
		}

		[Fact]
		public void The_flag_is_retried_once_but_never_after_code_2001()
		{
			// A server error is retried once, for two requests in all, while code 2001 is asked
			// only once.
			foreach (var (answer, expected) in new[] { ((500, "down"), 2), ((200, "{\"code\":\"2001\",\"msg\":\"unknown game\"}"), 1) })
			{
				using var kit = new Kit();
				using var server = new FixedAnswerServer(path => answer);
				// Set after the Kit constructor but before the manager is first read, so every
				// request goes to this server.
				ServerConnector.address = server.address;
				var manager = kit.manager;
				// Sixty frames at 1/30 s give two simulated seconds for any retries.
				kit.Frames(60);
				Assert.Equal(expected, server.Count("/game/promote/enable"));
			}
		}

		[Fact]
		public void The_promoted_list_is_retried_once()
		{
			using var kit = new Kit();
			// The flag succeeds with promotion on, and every other path fails with status 500.
			using var server = new FixedAnswerServer(path => path == "/game/promote/enable"
				? (200, "{\"code\":\"0000\",\"msg\":\"\",\"enable_promote_other\":true}")
				: (500, "down"));
			ServerConnector.address = server.address;
			var manager = kit.manager;
			kit.Frames(60);
			Assert.Equal(2, server.Count("/game/promote/active/list"));
			// The stub server received nothing, so no request fell back to it.
			Assert.Empty(kit.Paths());
		}
	}
}
