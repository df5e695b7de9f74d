/*
 * Describes an allowed orientation setup: a fixed orientation or AutoRotation, plus one autorotate
 * flag per direction. It checks whether a target orientation fits, treating both landscapes as one
 * and both portraits as one.
 */
using UnityEngine;

namespace PromotSystem
{
	[System.Serializable]
	public class ScreenOrientationConfig
	{
		public string tempName;
		public ScreenOrientation orientation = ScreenOrientation.AutoRotation;
		public bool autorotateToPortrait;
		public bool autorotateToPortraitUpsideDown;
		public bool autorotateToLandscapeRight;
		public bool autorotateToLandscapeLeft;
		public override string ToString ()
		{
			// The name comes first in the output, although it is argument 5.
			return string.Format ("{5} Config {0}:{1},{2},{3},{4}", orientation, autorotateToLandscapeLeft, autorotateToLandscapeRight, 
				autorotateToPortrait, autorotateToPortraitUpsideDown, tempName);
		}

		/// <summary>
		/// The flags apply even with a fixed orientation. With orientation Portrait, a
		/// LandscapeRight target folds to LandscapeLeft, fails the match and is rejected. Under
		/// AutoRotation, a PortraitUpsideDown target folds to Portrait and passes if either
		/// portrait flag is set. Targets other than the four directions skip the flag test.
		/// </summary>
		public bool IsAvailableOrientation(ScreenOrientation targetOrientation)
		{
			var isAccept = true;
			targetOrientation = ClampScreenOrientationType (targetOrientation);
			if (orientation != ScreenOrientation.AutoRotation && ClampScreenOrientationType(targetOrientation) != ClampScreenOrientationType(orientation))
				isAccept = false;
			if ((targetOrientation == ScreenOrientation.Portrait && (!autorotateToPortrait && !autorotateToPortraitUpsideDown)) ||
				(targetOrientation == ScreenOrientation.LandscapeLeft && (!autorotateToLandscapeLeft && !autorotateToLandscapeRight)))
				isAccept = false;
			return isAccept;
		}
		/// <summary>
		/// LandscapeRight folds into LandscapeLeft and PortraitUpsideDown into Portrait; any other
		/// value is returned unchanged.
		/// </summary>
		public static ScreenOrientation ClampScreenOrientationType(ScreenOrientation target)
		{
			if (target == ScreenOrientation.LandscapeLeft || target == ScreenOrientation.LandscapeRight)
				target = ScreenOrientation.LandscapeLeft;
			else if (target == ScreenOrientation.PortraitUpsideDown)
				target = ScreenOrientation.Portrait;
			return target;
		}
	}
}
