/*
 * Base promotion view that fills a main detail item and its extras with a record chosen by the
 * subclass, and shows itemRoot only while that record is ready. Update calls CheckInfoState every
 * 30th frame while nothing is shown, and again whenever the refresh countdown runs out; each call
 * resets the countdown. Static helpers create an instance from a Resources prefab that survives
 * scene loads, then show, hide or destroy it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PromotSystem
{
    public class PromotItem : MonoBehaviour
    {
        public GameObject itemRoot;
        public float updateBanenrTimeInterval = 60.0F;
        public float updateBanenrTimeLeft;


        public List<PromotDetailFillItem> additionDetailItems = new List<PromotDetailFillItem>();

        public PromotDetailFillItem detailItem;
        /// <summary>
        /// Set while no ready record is shown, which switches Update to frame-count polling.
        /// </summary>
        bool waitToShow = true;

        public virtual bool IsPromotInfoReady()
        {
            return false;
        }

        protected virtual PromotResponseBodyGameInfoAndResource GetPromotInfo(
            PromotResponseBodyGameInfoAndResource cullItem)
        {
            return null;
        }

        [ContextMenu("CheckInfoState")]
        protected void CheckInfoState()
        {
            bool flag = IsPromotInfoReady();
            if (flag)
            {
                // The record shown now is passed as cullItem when the next one is requested.
                DisplayInfo(GetPromotInfo(detailItem.gameInfo));
                waitToShow = false;
            }
            else
            {
                waitToShow = true;
                DisplayInfo(null);
            }
            updateBanenrTimeLeft = updateBanenrTimeInterval;
            PromotDetailFillItem.SetActive(itemRoot, flag);
        }

        void DisplayInfo(PromotResponseBodyGameInfoAndResource info)
        {
            DisplayInfo(detailItem, info);
            if (additionDetailItems.Count > 0)
            {
                for (int i = 0; i < additionDetailItems.Count; i++)
                {
                    DisplayInfo(additionDetailItems[i], info);
                }
            }
        }

        static void DisplayInfo(PromotDetailFillItem item, PromotResponseBodyGameInfoAndResource info)
        {
            if (info != null)
            {
                item.FillInfo(info);
                item.SendDisplayedPromotEvent(true);
            }
            else
            {
                item.ClearInfo();
            }
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            // A zero or negative interval turns off timed refresh, leaving only the polling done
            // while waiting.
            if ((waitToShow && Time.frameCount % 30 == 0) ||
                (updateBanenrTimeLeft <= 0F && updateBanenrTimeInterval > 0F))
            {
                CheckInfoState();
            }
            else
            {
                if (updateBanenrTimeInterval > 0F)
                {
                    updateBanenrTimeLeft -= Time.unscaledDeltaTime;
                }
            }
        }


        public static T CheckAndCreate<T>(ref T item) where T : Component
        {
            if (item == null)
            {
                // The prefab is loaded by the type's name, so PromotInterstital needs a Resources
                // prefab called PromotInterstital.
                item = Instantiate(Resources.Load(typeof(T).Name) as GameObject).GetComponent<T>();
                DontDestroyOnLoad(item);
            }
            PromotDetailFillItem.SetActive(item, true);
            return item;
        }

        public static T Display<T>(ref T item) where T : PromotItem
        {
            // Creates the item if needed, then fills it at once instead of waiting for the next
            // Update.
            item = CheckAndCreate(ref item);
            item.CheckInfoState();
            return item;
        }

        public static void Hide<T>(T item) where T : PromotItem
        {
            if (item != null)
            {
                PromotDetailFillItem.SetActive(item, false);
            }
        }

        public static void Destroy<T>(ref T item) where T : PromotItem
        {
            if (item != null)
            {
                Destroy(item.gameObject);
                item = null;
            }
        }
    }
}
