/*
 * Tests the promoted-item components on the stubbed engine. It covers showing, locking, hiding and
 * destroying the banner, and the banner's layout for each position, size and orientation. It also
 * covers interstitial, full-screen, video and resource-set items waiting for ready games, and the
 * culling of games by resource type. Each test builds its own Kit, which is disposed at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PromotSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
	public class ItemTests
	{
		static PromotBanner Banner() { return Kit.Find<PromotBanner>(); }

		[Fact]
		public void The_banner_shows_locks_unlocks_hides_and_is_destroyed()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			manager.ShowBannerAd(new PromotBannerShowOptions(PromotBannerPosition.Botton, PromotBannerType.Banner));
			var banner = Banner();
			Assert.True(PromotSystemManagers.IsInShowingBanner());
			Assert.True(banner.itemRoot.activeSelf);
			Assert.NotNull(banner.detailItem.gameInfo.GetResource(PromotResourceType.Banner, false));
			Assert.Equal(banner.detailItem.gameInfo.name, banner.detailItem.gameName.text);

			var dialog = new GameObject("Dialog");
			// Locking the banner with any object deactivates the banner object, and unlocking with
			// the same object activates it again.
			PromotSystemManagers.LockBanner(dialog);
			Assert.False(PromotSystemManagers.IsInShowingBanner());
			Assert.False(banner.gameObject.activeSelf);
			PromotSystemManagers.UnLockBanner(dialog);
			Assert.True(PromotSystemManagers.IsInShowingBanner());
			Assert.True(banner.gameObject.activeSelf);

			manager.HideBannerAd();
			Assert.False(banner.gameObject.activeSelf);
			Assert.False(PromotSystemManagers.IsInShowingBanner());
			manager.DestroyBannerAd();
			// Destroy only takes effect at the end of a frame, so one frame runs before the banner
			// compares equal to null.
			kit.Frames(1);
			Assert.True(banner == null);
			// Loading with the second argument true leaves no banner to find; only the later
			// ShowBannerAd brings an active one.
			manager.LoadBanner(new PromotBannerShowOptions(), true);
			Assert.Null(Banner());
			Assert.False(PromotSystemManagers.IsInShowingBanner());
			manager.ShowBannerAd();
			Assert.True(Banner().gameObject.activeSelf);
		}

		[Fact]
		public void The_banner_is_sized_and_placed_by_its_presets_for_each_position_size_and_orientation()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			// Each case gives the expected size, the anchor's y (0 for bottom, 1 for top) and the
			// y offset, which is half the height pointing inward: a banner 100 high gives 50 at
			// the bottom and -50 at the top.
			var cases = new List<(PromotBannerPosition, PromotBannerType, ScreenOrientation, Vector2 size, float anchorY, float posY)>
			{
				(PromotBannerPosition.Botton, PromotBannerType.Banner, ScreenOrientation.Portrait, new Vector2(648, 100), 0, 50),
				(PromotBannerPosition.Top, PromotBannerType.Banner, ScreenOrientation.Portrait, new Vector2(648, 100), 1, -50),
				(PromotBannerPosition.Botton, PromotBannerType.SmartBanner, ScreenOrientation.Portrait, new Vector2(1080, 150), 0, 75),
				(PromotBannerPosition.Top, PromotBannerType.SmartBanner, ScreenOrientation.Portrait, new Vector2(1080, 150), 1, -75),
				(PromotBannerPosition.Top, PromotBannerType.Banner, ScreenOrientation.LandscapeLeft, new Vector2(540, 90), 1, -45),
			};
			foreach (var (position, type, orientation, size, anchorY, posY) in cases)
			{
				// The orientation is set before each show so that the banner picks the preset for
				// it, as the landscape case shows with a height of 90 and an offset of -45.
				Screen.orientation = orientation;
				manager.ShowBannerAd(new PromotBannerShowOptions(position, type));
				var rect = Banner().detailItem.rectTransform;
				Assert.Equal(size, rect.sizeDelta);
				Assert.Equal(new Vector2(0.5f, anchorY), rect.anchorMin);
				Assert.Equal(rect.anchorMin, rect.anchorMax);
				Assert.Equal(new Vector2(0, posY), rect.anchoredPosition);
			}
		}

		[Fact]
		public void The_interstitial_opens_only_once_a_game_is_ready()
		{
			using var kit = new Kit();
			var manager = kit.manager;
			// Before Started no game is ready, so showing creates no interstitial.
			manager.ShowInterstitialAds();
			Assert.Null(Kit.Find<PromotInterstital>());
			Assert.False(manager.InShowingInterstitalTypePromotItem);
			kit.Started();
			manager.ShowInterstitialAds();
			Assert.True(manager.InShowingInterstitalTypePromotItem);
			Assert.Equal("g1", Kit.Find<PromotInterstital>().detailItem.gameInfo.game_id);
		}

		[Fact]
		public void The_full_screen_interstitial_shows_a_ready_game_with_its_picture()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			// Waits for the full-screen game to be ready, then one frame lets the item set its
			// picture.
			kit.Until(() => manager.IsPromotFullScreenInterstitialReady());
			manager.ShowFullScreenInterstitialAds();
			var item = Kit.Find<PromotFullScreenInterstital>();
			kit.Frames(1);
			Assert.True(manager.InShowingInterstitalTypePromotItem);
			Assert.Equal("g1", item.detailItem.gameInfo.game_id);
			// The width comes from the test picture data, which shows that the sprite was built
			// from the downloaded image.
			Assert.Equal(9, item.detailItem.imageInfos[0].image.sprite.texture.width);
		}

		[Fact]
		public void The_video_item_raises_its_event_with_the_cached_file()
		{
			using var kit = new Kit();
			kit.Started();
			PromotVideo video = null;
			PromotItem.CheckAndCreate(ref video);
			var paths = new List<string>();
			video.detailItem.videoInfos[0].stateChangeEvent.AddListener(paths.Add);
			PromotItem.Display(ref video);
			// Two frames let the video resource finish caching before the event's path list is
			// checked.
			kit.Frames(2);
			string expected = kit.cacheFolder + "/4_g1-4.mp4";
			Assert.Equal(new[] { expected }, paths);
			Assert.True(File.Exists(expected));
		}

		[Fact]
		public void The_resource_set_item_shows_a_game_with_all_its_types_ready()
		{
			using var kit = new Kit();
			kit.Started();
			PromotItem_UnSpecialItem item = null;
			PromotItem.Display(ref item);
			// Waits until the item is shown and every image has its sprite.
			kit.Until(() => item.itemRoot.activeSelf && item.detailItem.imageInfos.All(i => i.image.sprite != null));
			Assert.Equal(new[] { PromotResourceType.Icon, PromotResourceType.RectangleHouseAd }, item.resourceTypes);
			Assert.Equal(item.detailItem.gameInfo.name, item.detailItem.gameName.text);
		}

		[Fact]
		public void A_shown_item_hides_until_a_game_is_ready_then_shows_another_game_when_its_timer_runs_out()
		{
			using var kit = new Kit();
			var manager = kit.manager;
			PromotBanner banner = null;
			PromotItem.Display(ref banner);
			// No game is ready yet, so the freshly displayed banner keeps its root hidden.
			Assert.False(banner.itemRoot.activeSelf);
			kit.Until(() => banner.itemRoot.activeSelf);
			string first = banner.detailItem.gameInfo.game_id;
			// A larger frame limit, 70 * 30, gives the banner's refresh timer time to run out and
			// show another ready game.
			kit.Until(() => manager.IsPromotBannerReady() && banner.detailItem.gameInfo.game_id != first, 70 * 30);
			Assert.True(banner.itemRoot.activeSelf);
		}

		[Fact]
		public void Games_missing_a_type_are_culled_from_its_lists_and_type_sets_share_one_ready_group()
		{
			// Removes one resource entry of game g1 from the served data, so g1 lacks that
			// resource type.
			using var kit = new Kit(data => StartTests.Game(data, "g1")["resources"].First(r => (int)r["resource_type"] == 4).Remove());
			var manager = kit.manager;
			kit.Until(() => manager.IsPromotInterstitialReady() && manager.IsPromotBannerReady());
			kit.Frames(30);
			Assert.False(manager.IsPromotVideoReady());
			Assert.False(manager.IsPromotResourceReady(new[] { PromotResourceType.Image }));
			kit.Until(() => manager.IsPromotResourceReady(new[] { PromotResourceType.Icon, PromotResourceType.RectangleHouseAd }));

			var games = new List<PromotResponseBodyGameInfoAndResource> { manager.GetPromotInterstitialInfo() };
			// With no types given the interstitial game is kept, while asking for the two listed
			// types removes it.
			PromotSystemManagers.CullUnMatchResourceTypesGameList(ref games);
			Assert.Single(games);
			PromotSystemManagers.CullUnMatchResourceTypesGameList(ref games, PromotResourceType.InterstitialHouseAd, PromotResourceType.ShortVideo);
			Assert.Empty(games);

			// Groups of ready games are keyed by the set of types, so the same group comes back
			// whichever order the types are listed in.
			var group = manager.ChechAndGetPromotGameReadyInfo(new[] { PromotResourceType.RectangleHouseAd, PromotResourceType.Icon });
			Assert.Same(group, manager.ChechAndGetPromotGameReadyInfo(new[] { PromotResourceType.Icon, PromotResourceType.RectangleHouseAd }));
		}
	}
}
