/*
 * Sizes and anchors a promotion banner's detail item inside its canvas, based on the current
 * orientation, the banner type and the top or bottom position. Load hands the item to Display,
 * then SetToTargetLayout stores the type and position and calls FreshLayout. FreshLayout picks the
 * landscape or portrait preset list, finds the preset for the stored type and derives the banner
 * size from the canvas reference width. Readiness and banner info come from the
 * PromotSystemManagers singleton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PromotSystem;
using UnityEngine.UI;

namespace PromotSystem
{
	public class PromotBanner : PromotItem
	{
		[SerializeField]
		CanvasScaler _canvasScaler;
		public CanvasScaler canvasScaler {
			get {
				// An inspector-assigned scaler wins. Otherwise the first CanvasScaler on this
				// object or a parent is looked up and cached; if none exists, the lookup repeats
				// on every read and null is returned.
				if (_canvasScaler == null)
					_canvasScaler = gameObject.GetComponentInParent<CanvasScaler> ();
				return _canvasScaler;
			}
		}

		List<PromotBannerSizePreset> bannerSizePreset{
			get{
				// Only LandscapeLeft selects the landscape presets; every other value,
				// LandscapeRight included, falls to the portrait list.
				if (PromotCanvasOrientation.screenOrientation != ScreenOrientation.LandscapeLeft) {
					return bannerSizePortraitPreset;
				} else {
					return bannerSizeLandscapePreset;
				}
			}
		}

		[SerializeField]
		List<PromotBannerSizePreset> bannerSizeLandscapePreset = new List<PromotBannerSizePreset>();
		[SerializeField]
		List<PromotBannerSizePreset> bannerSizePortraitPreset = new List<PromotBannerSizePreset>();

		[SerializeField]
		PromotBannerType nowType;
		[SerializeField]
		PromotBannerPosition nowPosition;

		[Serializable]
		private class PromotBannerSizePreset
		{
			public PromotBannerType type = PromotBannerType.Banner;
			public float lengthRation = 0.6f;
			public float heightPreset = 100;
			/// <summary>
			/// Linear search that returns the first preset of the given type, so later duplicates
			/// are ignored; null means FreshLayout logs and leaves the layout untouched.
			/// </summary>
			public static PromotBannerSizePreset GetSizePreset(List<PromotBannerSizePreset> list, PromotBannerType type) {
				for (int i = 0; i < list.Count; i++) {
					if (list [i].type == type) {
						return list [i];
					}
				}
				return null;
			}

			public Vector2 GetBannerSize(float canvasWidth) {
				// The cast binds to canvasWidth alone, so only the width is truncated before
				// scaling: a width of 1080.7 with ratio 0.6 gives 1080 * 0.6 = 648, and the height
				// is the fixed preset value.
				return new Vector2 ((int)canvasWidth * lengthRation, heightPreset);
			}
		}

		[ContextMenu("FreshLayout")]
		public void FreshLayout(){
			var bannerSize = PromotBannerSizePreset.GetSizePreset (bannerSizePreset, nowType);
			PromotDebug.Log (string.Format ("Type {0}, Position {1}", nowType, nowPosition), this.gameObject);
			if (bannerSize != null) {
				var size = bannerSize.GetBannerSize (canvasScaler.referenceResolution.x);
				// A centred pivot is what lets an offset of half the height put the banner's edge
				// exactly on the canvas edge.
				detailItem.rectTransform.pivot = Vector2.one * 0.5f;
				PromotDebug.Log (name + " -> banner size :" + size, detailItem.gameObject);
				detailItem.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, size.x);
				detailItem.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, size.y);
	            // Worked case: a height of 100 gives posY 50. At Top it becomes -50 under a
	            // top-centre anchor, so the top edge meets the canvas top. At Bottom it stays +50
	            // above the bottom-centre anchor.
	            var posY = 0.5f * size.y;
				if (nowPosition == PromotBannerPosition.Top) {
	                posY *= -1;
	                detailItem.rectTransform.anchorMin = new Vector2(0.5f, 1f);
	            } else {
					detailItem.rectTransform.anchorMin = new Vector2(0.5f, 0);
	            }
				// Min and max anchors are made equal, so the item is anchored to a single point at
				// top or bottom centre.
				detailItem.rectTransform.anchorMax = detailItem.rectTransform.anchorMin;
				detailItem.rectTransform.anchoredPosition = Vector2.up * posY;
			} else {
				PromotDebug.Log ("Not Such Type Banner:" + nowType, this.gameObject);
			}
		}
		public void SetToTargetLayout(PromotBannerType type, PromotBannerPosition position){
			nowType = type;
			nowPosition = position;
			FreshLayout ();
		}


		/// <summary>
		/// The item is passed by reference to Display first, and the layout is then applied to
		/// whatever the reference holds afterwards.
		/// </summary>
		public static void Load(ref PromotBanner item, PromotBannerType type, PromotBannerPosition position) {
			Display<PromotBanner>(ref item);
			item.SetToTargetLayout (type, position);
		}

		/// <summary>
		/// Readiness is decided entirely by the manager singleton, not by this component.
		/// </summary>
		public override bool IsPromotInfoReady() {
			return PromotSystemManagers.Instance().IsPromotBannerReady();
		}

		protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem) {
			return PromotSystemManagers.Instance().GetPromotBannerInfo (cullItem);
		}


	}
}
