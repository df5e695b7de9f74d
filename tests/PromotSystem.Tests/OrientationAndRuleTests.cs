/*
 * Covers smaller parts of the kit one test at a time. Most tests cover the canvas orientation
 * component: how it swaps reference resolution and portrait or landscape items on a turn, how it
 * ignores orientations, and how it forces and restores the device orientation while enabled.
 * Others check the orientation config rules, the debug log switch, the JSON parser's success flag,
 * and the resource loader's md5 check and caching. The canvas tests reach a canvas by showing a
 * full-screen interstitial or the more-games window from a started kit.
 */
using System;
using System.IO;
using System.Linq;
using PromotSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
	public class OrientationAndRuleTests
	{
		/// <summary>
		/// Starts the kit, shows the full-screen interstitial and returns its component, which
		/// carries the orientation and scaler components used below.
		/// </summary>
		static PromotFullScreenInterstital ShownFullScreenInterstitial(Kit kit)
		{
			kit.Started().ShowFullScreenInterstitialAds();
			return Kit.Find<PromotFullScreenInterstital>();
		}

		[Fact]
		public void A_canvas_swaps_its_resolution_and_items_when_the_screen_turns()
		{
			using var kit = new Kit();
			var item = ShownFullScreenInterstitial(kit);
			var orientation = item.GetComponent<PromotCanvasOrientation>();
			var scaler = item.GetComponent<CanvasScaler>();
			// Forty frames let the canvas settle in its starting portrait state.
			kit.Frames(40);
			Assert.True(orientation.portraitStateItems[0].activeSelf);
			Assert.False(orientation.landscapeStateItems[0].activeSelf);

			Screen.orientation = ScreenOrientation.LandscapeLeft;
			kit.Frames(5);
			// A landscape screen swaps the reference resolution to 1920 by 1080 and shows the
			// landscape items instead.
			Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);
			Assert.False(orientation.portraitStateItems[0].activeSelf);
			Assert.True(orientation.landscapeStateItems[0].activeSelf);
		}

		[Fact]
		public void Ignored_orientations_leave_the_canvas_as_it_is_and_tell_listeners_once()
		{
			using var kit = new Kit();
			var item = ShownFullScreenInterstitial(kit);
			var orientation = item.GetComponent<PromotCanvasOrientation>();
			orientation.detectCanvasOrientation = false;
			int changes = 0;
			// The change event is private, so reflection is used to add a listener.
			var changeEvent = (UnityEngine.Events.UnityEvent)typeof(PromotCanvasOrientation)
				.GetField("_canvasOrientationChangeEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(orientation);
			changeEvent.AddListener(() => changes++);
			kit.Frames(2);
			orientation.SetCanvasToOrientation(ScreenOrientation.AutoRotation);
			kit.Frames(5);
			// Auto-rotation is set once and reported once, yet the canvas keeps its portrait
			// resolution of 1080 by 1920 and its portrait items.
			Assert.Equal(1, changes);
			Assert.Equal(new Vector2(1080, 1920), item.GetComponent<CanvasScaler>().referenceResolution);
			Assert.True(orientation.portraitStateItems[0].activeSelf);
		}

		[Fact]
		public void A_canvas_forces_its_orientation_while_enabled_and_restores_the_old_one()
		{
			using var kit = new Kit();
			var manager = kit.Started();
			manager.OpenPromotMoreGames(false);
			var window = Kit.Find<PromotMoregames>();
			var orientation = window.GetComponent<PromotCanvasOrientation>();
			// The window is disabled first so that the new settings are applied on the next
			// enable.
			window.gameObject.SetActive(false);
			orientation.setDeviceOrientation = true;
			orientation.targetScreenOrientation = new ScreenOrientationConfig { orientation = ScreenOrientation.LandscapeLeft, autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true };
			orientation.oldScreenOrientation = new ScreenOrientationConfig { orientation = ScreenOrientation.Portrait, autorotateToPortrait = true };
			window.gameObject.SetActive(true);
			// Enabling applies the target config: landscape left, with portrait auto-rotation
			// turned off.
			Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
			Assert.False(Screen.autorotateToPortrait);
			Assert.True(Screen.autorotateToLandscapeRight);
			window.gameObject.SetActive(false);
			// Disabling restores the old config, including its auto-rotation flags.
			Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
			Assert.True(Screen.autorotateToPortrait);
			Assert.False(Screen.autorotateToLandscapeLeft);
		}

		[Fact]
		public void An_orientation_config_accepts_both_directions_of_an_allowed_orientation_only()
		{
			var landscape = new ScreenOrientationConfig { autorotateToLandscapeLeft = true };
			// Allowing one landscape direction also accepts the opposite one, while a portrait
			// direction is refused.
			Assert.True(landscape.IsAvailableOrientation(ScreenOrientation.LandscapeRight));
			Assert.False(landscape.IsAvailableOrientation(ScreenOrientation.PortraitUpsideDown));
			var fixedPortrait = new ScreenOrientationConfig { orientation = ScreenOrientation.Portrait, autorotateToPortrait = true, autorotateToLandscapeLeft = true };
			// With a fixed portrait orientation, upside-down portrait is accepted, but landscape
			// is refused even though its auto-rotation flag is set.
			Assert.True(fixedPortrait.IsAvailableOrientation(ScreenOrientation.PortraitUpsideDown));
			Assert.False(fixedPortrait.IsAvailableOrientation(ScreenOrientation.LandscapeLeft));
		}

		[Fact]
		public void SetDebug_turns_the_debug_log_on_and_off()
		{
			// Console output is redirected so that the log can be read back; finally restores it,
			// and the debug flag is left off.
			var console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				PromotSystemManagers.SetDebug(true);
				PromotDebug.Log("shown");
				PromotSystemManagers.SetDebug(false);
				PromotDebug.Log("hidden");
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("shown -> Time:", output.ToString());
			Assert.DoesNotContain("hidden", output.ToString());
		}

		[Fact]
		public void JsonCustom_flags_bad_json_as_a_failure()
		{
			bool success = true;
			// Truncated JSON gives null and clears success; the next valid parse sets it back to
			// true, so the flag is written on every call.
			Assert.Null(JsonCustom.ToObject<PromotResponseBodyMessage>("{\"code\":", ref success));
			Assert.False(success);
			Assert.Equal("0000", JsonCustom.ToObject<PromotResponseBodyMessage>("{\"code\":\"0000\"}", ref success).code);
			Assert.True(success);
		}

		[Fact]
		public void A_loader_keeps_and_caches_only_data_that_matches_its_md5()
		{
			using var kit = new Kit();
			byte[] data = File.ReadAllBytes(Path.Combine(kit.dataFolder, "icon.png"));
			// The expected md5 is lowercase hex of the file's bytes.
			string md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(data)).ToLowerInvariant();
			Assert.True(PromotResourceInfoLoader.CheckMd5(data, md5));
			// The comparison is case-sensitive: the same hash in uppercase fails.
			Assert.False(PromotResourceInfoLoader.CheckMd5(data, md5.ToUpperInvariant()));

			// An md5 that does not match the data leaves the loader failed, with no sprite and no
			// cache file.
			var wrong = new PromotResourceInfoLoader(new PromotResponseBodyResourceInfo { resource_id = "r1", name = "icon.png", md5 = new string('0', 32) });
			wrong.SetData(data);
			Assert.Equal(PromotResourceInfoLoaderState.Failed, wrong.state);
			Assert.Null(wrong.GetSprite());
			Assert.False(File.Exists(Path.Combine(kit.cacheFolder, "0_r1.png")));

			var right = new PromotResourceInfoLoader(new PromotResponseBodyResourceInfo { resource_id = "r2", name = "icon.png", md5 = md5 });
			right.SetData(data);
			Assert.Equal(PromotResourceInfoLoaderState.Success, right.state);
			// The stub icon decodes to a texture four pixels wide, and the cached file holds
			// exactly the downloaded bytes.
			Assert.Equal(4, right.GetSprite().texture.width);
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(kit.cacheFolder, "0_r2.png")));
		}
	}
}
