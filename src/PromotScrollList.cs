/*
 * Builds a list of game entries the first time it is enabled. It asks the kit's manager for games
 * and copies the item template once for each game returned. The promoted list is fetched once. The
 * unpromoted list asks for its next batch, starting after the items it already holds, whenever the
 * scrollbar reaches its end value. A null list from the callback marks the end and stops further
 * requests. Only one request runs at a time, and after each batch the content's height is
 * recalculated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    /// <summary>
    /// Fills its content with copies of the item template, one per game: the promoted games once,
    /// or the unpromoted games page by page as the scrollbar reaches its end.
    /// </summary>
    public class PromotScrollList : MonoBehaviour
    {
        public bool isPromotGameList = true;
        public RectTransform content;
        public PromotDetailFillItem itemTemplate;
        public Scrollbar scrollbar;
        public ScrollbarValueType scrollbarValueType = ScrollbarValueType.ZeroToOne;

        public List<PromotDetailFillItem> items = new List<PromotDetailFillItem>();
        GetGameInfoRequest request;
        bool hasReachEnd;

        public bool HasReachEnd { get { return hasReachEnd; } }

        void Awake()
        {
            if (scrollbar != null)
            {
                scrollbar.onValueChanged.AddListener(OnScrollValueChanged);
            }
        }

        void OnEnable()
        {
            // request is null only before the first fetch, so enabling the list again does not
            // fetch it again.
            if (request == null)
            {
                RequestGameInfos();
            }
        }

        void OnScrollValueChanged(float value)
        {
            // With ZeroToOne the end is 1; with the other value type it is 0.
            float endValue = scrollbarValueType == ScrollbarValueType.ZeroToOne ? 1F : 0F;
            if (!isPromotGameList && value == endValue)
            {
                RequestGameInfos();
            }
        }

        void RequestGameInfos()
        {
            if (hasReachEnd || (request != null && !request.isDone))
            {
                return;
            }
            if (isPromotGameList)
            {
                request = PromotSystemManagers.Instance().GetPromotGameInfos(gameObject, FillItems);
            }
            else
            {
                // items.Count is the offset: after 10 items the next request starts from the 11th
                // game.
                request = PromotSystemManagers.Instance().GetUnPromotGameInfos(gameObject, FillItems, items.Count);
            }
        }

        void FillItems(List<PromotResponseBodyGameInfoAndResource> games)
        {
            if (games == null)
            {
                hasReachEnd = true;
                return;
            }
            for (int i = 0; i < games.Count; i++)
            {
                PromotDetailFillItem item = Instantiate(itemTemplate, content);
                item.FillInfo(games[i]);
                PromotDetailFillItem.SetActive(item, true);
                items.Add(item);
            }
            CaculateScrollContentSize();
        }

        public void CaculateScrollContentSize()
        {
            if (content != null && itemTemplate != null)
            {
                // For example, 12 items with a template 100 high make the content 1200 high.
                content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, items.Count * itemTemplate.rectTransform.rect.height);
            }
        }
    }
}
