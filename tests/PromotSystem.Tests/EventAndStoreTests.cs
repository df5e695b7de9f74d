/*
 * Tests that shown and clicked games are batched and posted to the statistics endpoints, and that
 * a failed post is kept for the next batch. It also checks that a queued click keeps the game it
 * was made for, and that store pages open the right market URL for each platform, both on a device
 * and in the editor.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using PromotSystem;
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
	public class EventAndStoreTests
	{
		/// <summary>
		/// Flattens a posted body to one "game_id:resource ids" string per info entry, so
		/// assertions stay short.
		/// </summary>
		static string[] Games(JObject body)
		{
			return body["info"].Select(i => (string)i["game_id"] + ":" + string.Join(",", i["resource_ids"].Select(r => (string)r))).ToArray();
		}

		[Fact]
		public void Shown_and_clicked_games_are_sent_in_batches_and_a_failed_send_is_put_back()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			manager.ShowInterstitialAds();
			var detail = Kit.Find<PromotInterstital>().detailItem;
			detail.SendClickPromotEvent();
			// Two short frames post nothing, so the events wait for their batch.
			kit.Frames(2);
			Assert.Empty(kit.Paths("/statistic/resource"));

			// Sixty-two one-second frames are enough for the pending show batch to be posted.
			kit.Frames(62, 1f);
			Assert.Contains("g1:g1-1", Games(kit.Bodies("/statistic/resource/show")[0]));
			detail.SendClickPromotEvent();
			kit.Frames(1);
			Assert.Equal(new[] { "g1:g1-1", "g1:g1-1" }, Games(kit.Bodies("/statistic/resource/click")[0]));

			string address = ServerConnector.address;
			// The using block disposes the server at once, so the address points to a server that
			// no longer answers and the next send fails.
			using (var dead = new FixedAnswerServer(path => (503, "down")))
			{
				ServerConnector.address = dead.address;
			}
			kit.Frames(60, 1f);
			detail.SendClickPromotEvent();
			kit.Frames(1);
			ServerConnector.address = address;
			kit.Frames(61, 1f);
			detail.SendClickPromotEvent();
			kit.Frames(1);
			// Only two click bodies reach the live server, and the second holds both clicks: the
			// failed batch was put back and posted with the new click.
			Assert.Equal(2, kit.Bodies("/statistic/resource/click").Count);
			Assert.Equal(new[] { "g1:g1-1", "g1:g1-1" }, Games(kit.Bodies("/statistic/resource/click")[1]));
		}

		[Fact]
		public void A_waiting_event_keeps_the_resource_ids_of_the_game_it_was_made_for()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			manager.ShowBannerAd(new PromotBannerShowOptions());
			var banner = Kit.Find<PromotBanner>();
			banner.updateBanenrTimeInterval = 0;
			var detail = banner.detailItem;
			string first = detail.gameInfo.game_id;
			detail.SendClickPromotEvent();
			// Refills the item with another game after the click, so the queued event must still
			// name the first game and its resource.
			detail.FillInfo(manager.GetPromotBannerInfo(detail.gameInfo));
			Assert.NotEqual(first, detail.gameInfo.game_id);
			kit.Frames(61, 1f);
			detail.SendClickPromotEvent();
			kit.Frames(1);
			Assert.Equal(first + ":" + first + "-5", Games(kit.Bodies("/statistic/resource/click")[0])[0]);
		}

		[Fact]
		public void Store_pages_open_the_market_url_of_the_platform()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			manager.ShowInterstitialAds();
			Kit.Find<PromotInterstital>().detailItem.OpenPromotItem();
			Assert.Equal("market://details?id=com.example.puzzle", Host.lastOpenedUrl);
			Assert.True(manager.OpenGameMarketPage());
			Assert.Equal("market://search?q=pub:Example+Games", Host.lastOpenedUrl);
			Assert.True(manager.OpenPromotMoreGames(true));
			Assert.Equal("https://play.google.com/store/apps/dev?id=5700313618786177705", Host.lastOpenedUrl);

			// Outside the editor, iOS store links become itms links without the country part, and
			// other Android links pass through unchanged.
			Assert.Equal("itms://itunes.apple.com/app/id284882215", PromotPlatForm.OpenMarketPage("https://itunes.apple.com/us/app/id284882215", PromotPlatformType.IOS));
			Assert.Equal("itms://itunes.apple.com/developer/id2848", PromotPlatForm.OpenMarketPage("https://itunes.apple.com/us/developer/id2848", PromotPlatformType.IOS));
			Assert.Equal("https://example.com/game", PromotPlatForm.OpenMarketPage("https://example.com/game", PromotPlatformType.Android));
			// In the editor, market and itms links are turned back into web links, and the opened
			// URL records that form.
			Application.isEditor = true;
			Assert.Equal("https://play.google.com/store/apps/details?id=com.example.puzzle", PromotPlatForm.OpenMarketPage("market://details?id=com.example.puzzle", PromotPlatformType.Android));
			Assert.Equal("https://itunes.apple.com/app/id284882215", PromotPlatForm.OpenMarketPage("itms://itunes.apple.com/app/id284882215", PromotPlatformType.IOS));
			Assert.Equal("https://itunes.apple.com/app/id284882215", Host.lastOpenedUrl);
		}
	}
}
