/*
 * PromotItem variant that asks the manager for interstitial readiness and for the next
 * interstitial record.
 */
using UnityEngine;

namespace PromotSystem
{
    public class PromotInterstital : PromotItem
    {

        public override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotInterstitialReady();
        }

        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotInterstitialInfo(cullItem);
        }
    }
}
