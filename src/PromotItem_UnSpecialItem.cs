/*
 * PromotItem variant that asks the manager for readiness and records matching the resourceTypes
 * list, passing targetGroup by reference so the manager can update the group it keeps between
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    public class PromotItem_UnSpecialItem : PromotItem
    {
        public PromotResourceType[] resourceTypes;

        [SerializeField]
        PromotResourceReadyInfo targetGroup;

        public override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotResourceReady(ref targetGroup, resourceTypes);
        }

        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotResourceInfo(ref targetGroup, resourceTypes, cullItem);
        }
        
    }
}
