/*
 * Interstitial variant of PromotItem that takes readiness and the next record from the manager's
 * full-screen interstitial queries.
 */
using UnityEngine;

namespace PromotSystem
{
    public class PromotFullScreenInterstital : PromotItem
    {
        public override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotFullScreenInterstitialReady();
        }

        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotFullScreenInterstitialInfo(cullItem);
        }
    }
}
