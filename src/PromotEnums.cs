/*
 * Declares the enumerations shared by the promotion code: event kinds, resource loader states,
 * resource kinds, scrollbar direction, platform, and banner type and position.
 */
using UnityEngine;
namespace PromotSystem
{
  public enum PromotEventType
  {
      /// <summary>
      /// Click and StartUp follow implicitly, taking 1 and 2.
      /// </summary>
      Impression = 0,
      Click,
      StartUp,
  }

  public enum PromotResourceInfoLoaderState
  {
      None,
      InRequesting,
      Success,
      Failed,
      DelayInRequesting
  }


  public enum PromotResourceType
  {
      Icon,
      InterstitialHouseAd,
      RectangleHouseAd,
      FullScreenHouseAd,
	    ShortVideo,	
      Banner,
      Image,
  }


  public enum ScrollbarValueType
  {
      ZeroToOne,
      OneToZero
  }

public enum PromotPlatformType
{
    /// <summary>
    /// The only negative member, kept apart from the real platforms numbered from 0.
    /// </summary>
    Unknown = -1,   // 指示未知平台
    Android = 0,    // Android 平台
    IOS = 1,         // iOS 平台
    Android_TapTap =2
}

    public enum PromotBannerType
    {
        SmartBanner,
        Banner
    }

    public enum PromotBannerPosition
    {
        Top,
        Botton
    }
}
