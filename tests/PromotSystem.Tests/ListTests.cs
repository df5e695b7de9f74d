/*
 * Tests the kit's game lists from two sides. One side is the more-games window, with its promoted
 * and unpromoted tabs and the way the unpromoted tab loads further pages as it is scrolled to the
 * end. The other side is the callback API, where promoted games arrive in one list and unpromoted
 * games arrive in slices from a start index. A null slice marks the end of the unpromoted games. A
 * last test checks that installed promoted games are dropped and refilled, and that this is
 * checked again on each scene load unless culling is turned off.
 */
using System.Collections.Generic;
using System.Linq;
using PromotSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PromotSystem.Tests
{
	public class ListTests
	{
		/// <summary>
		/// Item titles in display order, read from each item's gameName label.
		/// </summary>
		static List<string> Names(PromotScrollList list)
		{
			return list.items.Select(i => i.gameName.text).ToList();
		}

		[Fact]
		public void The_more_games_window_lists_promoted_games_and_pages_unpromoted_games_to_the_end_as_it_is_scrolled()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			Assert.True(manager.OpenPromotMoreGames(false));
			Assert.True(manager.InShowingPromotMoregames);
			var window = Kit.Find<PromotMoregames>();
			// taps[0] is the promoted tab and taps[1] the unpromoted one; only the promoted tab's
			// window starts active.
			var (promot, unpromot) = (window.taps[0], window.taps[1]);
			Assert.True(promot.tapWindow.gameObject.activeSelf);
			Assert.False(unpromot.tapWindow.gameObject.activeSelf);
			Assert.Equal(new[] { "Puzzle Quest", "Space Racer", "Farm Story" }, Names(promot.scrollList));
			// The content height follows the item count: 600 for three items here and 2000 for ten
			// below.
			Assert.Equal(600, promot.scrollList.content.sizeDelta.y);

			// Only the first unpromoted page is loaded at this point, so four items are shown.
			unpromot.tapButton.OnClick();
			Assert.False(promot.tapWindow.gameObject.activeSelf);
			Assert.True(unpromot.tapWindow.gameObject.activeSelf);
			Assert.True(unpromot.tapButton.selectedViews[0].activeSelf);
			Assert.False(promot.tapButton.selectedViews[0].activeSelf);
			Assert.True(promot.tapButton.unselectedViews[0].activeSelf);
			Assert.Equal(4, unpromot.scrollList.items.Count);

			var scrollbar = unpromot.scrollList.scrollbar;
			// Each pass moves the scrollbar to the middle and then to the end, then runs five
			// frames so that a requested page can arrive. Five passes fetch pages 1 to 4; the last
			// one only confirms that the end is reached.
			for (int page = 0; page < 5; page++)
			{
				scrollbar.value = 0.5f;
				scrollbar.value = 1f;
				kit.Frames(5);
			}
			Assert.True(unpromot.scrollList.HasReachEnd);
			Assert.Equal(Enumerable.Range(1, 10).Select(i => "Inactive Game " + i), Names(unpromot.scrollList));
			Assert.Equal(new[] { "1", "2", "3", "4" }, kit.Bodies("/game/promote/inactive/list").Select(b => (string)b["page"]));
			Assert.Equal(2000, unpromot.scrollList.content.sizeDelta.y);

			promot.tapButton.OnClick();
			Assert.True(promot.tapWindow.gameObject.activeSelf);
			Assert.Equal(3, promot.scrollList.items.Count);
		}

		[Fact]
		public void Game_lists_answer_when_their_data_is_in_and_the_last_slice_is_followed_by_null()
		{
			using var kit = new Kit();
			var manager = kit.manager;
			var owner = new GameObject("List");
			// One frame lets the kit start before the list is requested.
			kit.Frames(1);
			var promoted = new List<List<PromotResponseBodyGameInfoAndResource>>();
			var request = manager.GetPromotGameInfos(owner, promoted.Add);
			// Until the promoted list is in, the callback is held back rather than called at once.
			Assert.Empty(promoted);
			kit.Until(() => request.isDone);
			Assert.Equal(new[] { "g1", "g2", "g3" }, promoted.Single().Select(g => g.game_id));

			var slices = new List<string>();
			void Collect(List<PromotResponseBodyGameInfoAndResource> games)
			{
				slices.Add(games == null ? "null" : string.Join(",", games.Select(g => g.game_id)));
			}
			// Each pass makes a new request from index 0, so several slices may be collected; only
			// the last one, with the whole first page, is checked.
			kit.Until(() => manager.GetUnPromotGameInfos(owner, Collect, 0).isDone);
			Assert.Equal("u1,u2,u3,u4", slices.Last());
			// A second checked request while the first runs is refused, not sent as well.
			manager.RequestUnPromotListFromServer();
			manager.RequestUnPromotListFromServer();
			kit.Frames(1);
			// Only one more page, page 2, was requested despite the two calls.
			Assert.Equal(new[] { "1", "2" }, kit.Bodies("/game/promote/inactive/list").Select(b => (string)b["page"]));
			slices.Clear();
			// Index 8 lies past the loaded games, so nothing is answered until pages 3 and 4 are
			// fetched. The answer is then u9,u10, followed by null because no more games exist.
			request = manager.GetUnPromotGameInfos(owner, Collect, 8);
			Assert.Empty(slices);
			kit.Until(() => request.isDone);
			Assert.Equal(new[] { "u9,u10", "null" }, slices);
			Assert.Equal(new[] { "1", "2", "3", "4" }, kit.Bodies("/game/promote/inactive/list").Select(b => (string)b["page"]));
			slices.Clear();
			// Index 12 is past all ten games: the request is done at once, with an empty slice and
			// then null.
			Assert.True(manager.GetUnPromotGameInfos(owner, Collect, 12).isDone);
			Assert.Equal(new[] { "", "null" }, slices);
			slices.Clear();
			// Index 4 falls within loaded games, so the slice arrives during the call, without
			// null because more games follow.
			manager.GetUnPromotGameInfos(owner, Collect, 4);
			Assert.Equal(new[] { "u5,u6,u7,u8" }, slices);
		}

		[Fact]
		public void Installed_promoted_games_are_replaced_by_unpromoted_games_and_rechecked_on_scene_change()
		{
			using var kit = new Kit();
			Host.installedPackages.Add("com.example.puzzle");
			var manager = kit.manager;
			var owner = new GameObject("List");
			// Kept across the scene loads below, so the same owner is used for every request.
			Object.DontDestroyOnLoad(owner);
			// The callback sets ids only if the list is answered during the call; otherwise this
			// returns null.
			List<string> Promoted()
			{
				List<string> ids = null;
				manager.GetPromotGameInfos(owner, games => ids = games.Select(g => g.game_id).ToList());
				return ids;
			}
			// Waits until the resources of the replacement game have been asked for once and three
			// promoted games are listed again.
			kit.Until(() => kit.Paths("/game/resource/list").Count == 1 && Promoted()?.Count == 3);
			// g1 is culled and the first unpromoted game, u1, fills the gap.
			Assert.Equal(new[] { "g2", "g3", "u1" }, Promoted());
			var asked = kit.Bodies("/game/resource/list")[0]["game_ids"].Single();
			Assert.Equal("u1", (string)asked["game_id"]);
			// The replacement game's resources are asked for in six types, as for a promoted game.
			Assert.Equal(6, asked["resource_type"].Count());

			Host.installedPackages.Add("com.example.racer");
			// A scene load runs the installed check again: g2 goes as well, and no further game
			// takes its place.
			SceneManager.LoadScene("Level2");
			kit.Frames(1);
			Assert.Equal(new[] { "g3", "u1" }, Promoted());

			// With culling off, a newly installed game stays listed after the next scene load.
			manager.SetCullInstallFlag(false);
			Host.installedPackages.Add("com.example.farm");
			SceneManager.LoadScene("Level3");
			kit.Frames(1);
			Assert.Equal(new[] { "g3", "u1" }, Promoted());
		}
	}
}
