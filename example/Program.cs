// The example plays the host's part: it starts the promotion server stand-in, sets the player as
// Unity would, runs the frames, and makes the game's calls to the kit, printing what comes back.
// Usage: dotnet run --project example [data folder] [installed package id ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PromotSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	/// <summary>
	/// Counts the steps reported as failed; Main's last line and exit code depend on it being zero.
	/// </summary>
	static int failures;

	/// <summary>
	/// The steps run in order and share state: later ones reuse the manager, the interstitial found
	/// earlier and the clock the frames have advanced. Main returns 0 only when no step failed, and
	/// 1 at once if the kit never gets ready.
	/// </summary>
	static int Main(string[] args)
	{
		string data = args.Length > 0 ? args[0] : FindData();
		// The using declaration closes the server's listener on every return from Main, the early
		// return 1 included.
		using var server = new PromoServer.PromoServer(data);
		// Set before any kit call below, so the kit's requests go to the port this server picked.
		ServerConnector.address = server.Address;
		// Arguments after the data folder count as packages already installed when the kit asks
		// the package manager for a launch intent.
		Host.installedPackages.AddRange(args.Skip(1));

		// Android and not the editor, because AndroidJavaObject throws on any other platform and
		// the installed-package checks go through it.
		Application.platform = RuntimePlatform.Android;
		Application.isEditor = false;
		Application.identifier = "com.example.host";
		// Each run starts as a fresh install, so no resource cached from other data is reused.
		string player = Path.Combine(Path.GetTempPath(), "promot-example");
		if (Directory.Exists(player))
		{
			Directory.Delete(player, true);
		}
		Application.temporaryCachePath = Path.Combine(player, "Android", "data", "com.example.host", "cache");
		// Portrait with width below height, so the later turn to landscape swaps the two values.
		Screen.orientation = ScreenOrientation.Portrait;
		Screen.width = 1080;
		Screen.height = 1920;
		Console.WriteLine("== Promotion server stand-in at " + server.Address + ", data " + data);

		var manager = PromotSystemManagers.Instance();
		// All five must hold before the first step: the game list is loaded and the banner, both
		// interstitials and the video report ready. The condition is polled for up to 600 frames
		// or a minute.
		bool ready = Frames(() => manager.hasLoadPromotGameList && manager.IsPromotBannerReady() && manager.IsPromotInterstitialReady()
			&& manager.IsPromotFullScreenInterstitialReady() && manager.IsPromotVideoReady());
		Report("Start", ready, "promoted games " + manager.promotGamesCount + ", resources cached in " + PromotCache.CachesDir);
		if (!ready)
		{
			return 1;
		}

		// A bottom standard banner, then a top smart banner; each report shows the size, anchor
		// and position the shown item's rect got.
		foreach (var (position, size) in new[] { (PromotBannerPosition.Botton, PromotBannerType.Banner), (PromotBannerPosition.Top, PromotBannerType.SmartBanner) })
		{
			manager.ShowBannerAd(new PromotBannerShowOptions(position, size));
			var banner = UnityEngine.Object.FindObjectOfType<PromotBanner>();
			var rect = banner.detailItem.rectTransform;
			Report("Banner " + position + " " + size, PromotSystemManagers.IsInShowingBanner(),
				Name(banner.detailItem) + ", size " + rect.sizeDelta + ", anchor " + rect.anchorMin + ", position " + rect.anchoredPosition);
		}
		// The step passes only if locking with this object hides the banner and unlocking with the
		// same object shows it again.
		var dialog = new GameObject("Dialog");
		PromotSystemManagers.LockBanner(dialog);
		bool locked = !PromotSystemManagers.IsInShowingBanner();
		PromotSystemManagers.UnLockBanner(dialog);
		Report("Banner locked, then unlocked", locked && PromotSystemManagers.IsInShowingBanner(), "showing again: " + PromotSystemManagers.IsInShowingBanner());

		manager.ShowInterstitialAds();
		var interstitial = UnityEngine.Object.FindObjectOfType<PromotInterstital>();
		// The pass test is the manager's flag, not whether an interstitial object was found; Name
		// reports "nothing shown" for null.
		Report("Interstitial", manager.InShowingInterstitalTypePromotItem, Name(interstitial?.detailItem));

		manager.ShowFullScreenInterstitialAds();
		var fullScreen = UnityEngine.Object.FindObjectOfType<PromotFullScreenInterstital>();
		Report("Full-screen interstitial", fullScreen != null, Name(fullScreen?.detailItem));

		PromotVideo video = null;
		// video starts null and CheckAndCreate fills it through the ref. The listener is added
		// before Display so the path reported during display is caught.
		PromotItem.CheckAndCreate(ref video);
		string videoPath = null;
		video.detailItem.videoInfos[0].stateChangeEvent.AddListener(path => videoPath = path);
		PromotItem.Display(ref video);
		Frames(() => !string.IsNullOrEmpty(videoPath));
		Report("Video item", !string.IsNullOrEmpty(videoPath), Name(video.detailItem) + ", video " + videoPath);

		PromotItem_UnSpecialItem resourceItem = null;
		PromotItem.Display(ref resourceItem);
		// Passes once the item's root is active and every image slot has a sprite, that is, after
		// its resources were fetched and decoded.
		bool filled = Frames(() => resourceItem.itemRoot.activeSelf && resourceItem.detailItem.imageInfos.All(i => i.image.sprite != null));
		Report("Resource-set item", filled, Name(resourceItem.detailItem) + " with " + string.Join(", ", resourceItem.resourceTypes));

		// The interstitial found earlier; this throws if none was found then.
		var clicked = interstitial.detailItem;
		clicked.SendClickPromotEvent();
		clicked.OpenPromotItem();
		Report("Click on the interstitial", Host.lastOpenedUrl != null, "opened " + Host.lastOpenedUrl);
		Console.WriteLine("-- stepping the clock past the events' send interval");
		// 62 frames of one second each move the game clock 62 seconds, because Time advances only
		// with frames. The second click's event therefore falls after the interval, and two more
		// frames give it a chance to be sent.
		Frames(() => false, 62, 1f);
		clicked.SendClickPromotEvent();
		Frames(() => false, 2);

		// Cleared before each call so that its check sees only the url that call opened.
		Host.lastOpenedUrl = null;
		manager.OpenGameMarketPage();
		Report("Game market page", Host.lastOpenedUrl != null, "opened " + Host.lastOpenedUrl);
		Host.lastOpenedUrl = null;
		manager.OpenPromotMoreGames(true);
		Report("Publisher page", Host.lastOpenedUrl != null, "opened " + Host.lastOpenedUrl);

		// false opens the in-game window rather than a url.
		manager.OpenPromotMoreGames(false);
		var window = UnityEngine.Object.FindObjectOfType<PromotMoregames>();
		var promoted = window.taps[0].scrollList;
		Report("More games: promoted tab", promoted.items.Count > 0, Names(promoted.items));
		// The second tab is selected the way a click would do it; enabling its list requests the
		// first page.
		window.taps[1].tapButton.OnClick();
		var unpromoted = window.taps[1].scrollList;
		Frames(() => unpromoted.items.Count > 0);
		Report("More games: unpromoted tab", unpromoted.items.Count > 0, Names(unpromoted.items));
		// At most 18 more pages. Setting 0.5 and then 1 makes the value change to the end even
		// when it was already there, which is what triggers the list's next request.
		for (int page = 2; page < 20 && !unpromoted.HasReachEnd; page++)
		{
			int before = unpromoted.items.Count;
			unpromoted.scrollbar.value = 0.5f;
			unpromoted.scrollbar.value = 1f;
			Frames(() => unpromoted.items.Count > before || unpromoted.HasReachEnd);
			// "end of list" when the end flag was set and no new items came; otherwise the names
			// added by this page.
			Console.WriteLine("   scrolled to the end: " + (unpromoted.HasReachEnd && unpromoted.items.Count == before ? "end of list" : Names(unpromoted.items.Skip(before))));
		}
		Report("More games: unpromoted list ended", unpromoted.HasReachEnd, unpromoted.items.Count + " games");

		manager.ShowFullScreenInterstitialAds();
		fullScreen = UnityEngine.Object.FindObjectOfType<PromotFullScreenInterstital>();
		var orientation = fullScreen.GetComponent<PromotCanvasOrientation>();
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		// The screen swaps its size at once, and the step passes when the canvas has shown every
		// landscape item.
		bool turned = Frames(() => orientation.landscapeStateItems.All(i => i.activeSelf));
		Report("Screen turned to landscape", turned, "full-screen canvas " + fullScreen.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution
			+ ", landscape items shown " + orientation.landscapeStateItems.All(i => i.activeSelf) + ", portrait items shown " + orientation.portraitStateItems.Any(i => i.activeSelf));

		var owner = new GameObject("Promoted list");
		// Kept across the scene load below, so the owner given to GetPromotGameInfos is still
		// alive when it is called again.
		UnityEngine.Object.DontDestroyOnLoad(owner);
		List<PromotResponseBodyGameInfoAndResource> games = null;
		manager.GetPromotGameInfos(owner, list => games = list);
		// games is read right after the call, so this relies on the callback running inside it
		// with the list loaded at start. The first game's store url gives the package id that is
		// then marked as installed.
		string installed = PromotPlatForm.GetTargetId(games[0].url, PromotPlatformType.Android);
		Host.installedPackages.Add(installed);
		SceneManager.LoadScene("Level2");
		Frames(() => false, 2);
		manager.GetPromotGameInfos(owner, list => games = list);
		// Passes if, after the scene change, no promoted game's url ends with the package now
		// installed.
		Report("Scene change with " + installed + " installed", games.All(g => !g.url.EndsWith(installed)), "promoted games left: " + string.Join(", ", games.Select(g => g.name)));

		Console.WriteLine(failures == 0 ? "== Done" : "== " + failures + " step(s) got nothing");
		return failures == 0 ? 0 : 1;
	}

	static string FindData()
	{
		// Walks up from the working directory to the root and takes the first folder holding
		// stubs/PromoServer/data, so running from a build folder deep inside the repository still
		// finds the data.
		for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
		{
			string data = Path.Combine(dir.FullName, "stubs", "PromoServer", "data");
			if (Directory.Exists(data))
			{
				return data;
			}
		}
		// No ancestor had it: a relative path, which the server resolves against the working
		// directory.
		return "stubs/PromoServer/data";
	}

	/// <summary>Runs frames until done or the frame count (at most about a minute of real time) runs out.</summary>
	static bool Frames(Func<bool> done, int maxFrames = 600, float deltaTime = 1f / 30f)
	{
		// A wall-clock cap of one minute besides the frame count, since a frame may wait on real
		// downloads.
		var until = DateTime.UtcNow.AddMinutes(1);
		for (int i = 0; i < maxFrames && DateTime.UtcNow < until; i++)
		{
			if (done())
			{
				return true;
			}
			Host.RunFrame(deltaTime);
		}
		// One last check, so a condition met by the final frame still counts.
		return done();
	}

	static string Name(PromotDetailFillItem item)
	{
		// The game's name and id, or "nothing shown" when there is no item or it holds no game.
		return item == null || item.gameInfo == null ? "nothing shown" : "shows " + item.gameInfo.name + " (" + item.gameInfo.game_id + ")";
	}

	static string Names(IEnumerable<PromotDetailFillItem> items)
	{
		return string.Join(", ", items.Select(i => i.gameName.text));
	}

	static void Report(string step, bool ok, string result)
	{
		if (!ok)
		{
			failures++;
		}
		// "!!" marks a failed step, "==" a passed one.
		Console.WriteLine((ok ? "== " : "!! ") + step + ": " + result);
	}
}
