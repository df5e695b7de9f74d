/*
 * A video promotion item that asks the PromotSystemManagers singleton both whether video info is
 * ready and for the info itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    public class PromotVideo : PromotItem
    {
        public override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotVideoReady();
        }

        /// <summary>
        /// The given item is passed straight to the manager's video lookup.
        /// </summary>
        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotVideoInfo(cullItem);
        }
    }
}
