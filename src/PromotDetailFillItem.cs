/*
 * Fills one promotion card from a game record: name, rating fill and texts, install count, price,
 * download buttons, platform flags, one randomly shown item, and image and video slots. FillInfo
 * stores the record, asks the manager for a loader for each slot's resource type, rebuilds
 * resource_ids and checks the slots once. After that, Update checks every slot each frame, so
 * sprites and video paths appear as loaders finish, and failed loaders are handed back to the
 * manager for reload. ClearInfo drops the record and the loaders. Static helpers that skip null
 * targets and unchanged states handle activation and enabling, and other classes use them too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    [System.Serializable]
    public class PromotClickEvent : UnityEngine.Events.UnityEvent<PromotDetailFillItem> { }


    public class PromotDetailFillItem : MonoBehaviour
    {
        /// <summary>
        /// Returns true only when the loader reports Success. A Failed loader is passed to the
        /// manager for reload on every call while it stays failed; a null loader or any other state
        /// returns false.
        /// </summary>
        public class DetailResourceInfo
        {
            public PromotResourceType resourceType;
            public PromotResourceInfoLoader infoLoader;
            public virtual bool CheckInfo ()
            {
                bool result = false;
                if (infoLoader != null)
                {
                    if (infoLoader.state == PromotResourceInfoLoaderState.Failed)
                    {
                        PromotSystemManagers.Instance().StartReLoadFailResourceDatas(infoLoader);
                    }
                    else
                    if (infoLoader.state == PromotResourceInfoLoaderState.Success)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }


        [System.Serializable]
        public class ImageInfo : DetailResourceInfo
        {
            public Image image;

            /// <summary>
            /// Returns true only on the call that changes the sprite to a non-null one; later calls
            /// with the same sprite return false. When the image or loader is null, the current
            /// sprite is left in place.
            /// </summary>
            public override bool CheckInfo ()
            {
                bool result = false;
                if (image != null &&
                    infoLoader != null )
                {
                    if(infoLoader.state == PromotResourceInfoLoaderState.Failed)
                    {
                        PromotSystemManagers.Instance().StartReLoadFailResourceDatas(infoLoader);
                    }
                    else
                    if (image.sprite != infoLoader.GetSprite())
                    {
                        image.sprite = infoLoader.GetSprite();
                        result = image.sprite != null;
                    }
                }
                return result;
            }
        }
        [System.Serializable]
        public class VideoInfo : DetailResourceInfo
        {
            [System.Serializable]
            public class VideoStateChangeEvent : UnityEngine.Events.UnityEvent<string> { }

            /// <summary>
            /// Makes the first check raise the event even when the path stays empty, so listeners
            /// always get an initial state.
            /// </summary>
            [SerializeField]
            private bool hasInited;

            [SerializeField]
            private string preVideo = "";
            [SerializeField]
            private string nowVideo = "";
            public VideoStateChangeEvent stateChangeEvent = new VideoStateChangeEvent();

            /// <summary>
            /// The event fires whenever the reported path changes. The result is worked out before
            /// preVideo is updated, so it is true only when a non-empty path is left: "" to "a.mp4"
            /// returns false, "a.mp4" to "b.mp4" or to "" returns true. An unchanged path returns
            /// the base result.
            /// </summary>
            public override bool CheckInfo()
            {
                bool result = base.CheckInfo();
                nowVideo = result ? infoLoader.GetFilePath() : "";
                if (preVideo != nowVideo)
                {
                    result = string.IsNullOrEmpty(preVideo) == false;
                    InvokeStateChangeEvent();
                }else
                if (hasInited == false)
                {
                    InvokeStateChangeEvent();
                }
                return result;
            }

            void InvokeStateChangeEvent()
            {
                hasInited = true;
                preVideo = nowVideo;
                // An exception thrown by a listener is logged, so it does not stop the per-frame
                // check that raised it.
                try
                {
                    stateChangeEvent.Invoke(preVideo);
                }
                catch (System.Exception ex)
                {
                    PromotDebug.LogError(
                        "Invoke VideoStateChageEvent :" +
                        preVideo +
                        " -> exception :" +
                        ex.Message);
                }


            }

        }

        /// <summary>
        /// Pairs a platform type with the objects shown only when the manager's platform equals it.
        /// </summary>
        [System.Serializable]
        public class PromotPlatformTypeFlags
        {
            public PromotPlatformType platformType;
            public List<GameObject> platformFlags = new List<GameObject>();
        }

        RectTransform _rectTransform;


        public PromotClickEvent onClickEvent = new PromotClickEvent();

        public Image rating_value;
        public Text gameName;
        public Text rating_ValueText;
        public Text rating_Count;
        public Text install;
        public Text price;

        public List<PromotDetailFillItem.PromotPlatformTypeFlags> platformFlags = new List<PromotPlatformTypeFlags>();


        //Random show Items
        public List<GameObject> randomShowItems = new List<GameObject>();

        //Image and Video
        public List<ImageInfo> imageInfos = new List<ImageInfo>();
        public List<VideoInfo> videoInfos = new List<VideoInfo>();

        public List<GameObject> payforDownLoadButtons = new List<GameObject>();
        public List<GameObject> fresFlags = new List<GameObject>();
         public List<GameObject> freeDownLoadButtons = new List<GameObject>();

        /// <summary>
        /// Resource ids of every slot whose loader has resource info, images first, then videos; it
        /// is rebuilt by UpdateResourceIds.
        /// </summary>
        public List<string> resource_ids = new List<string>();

        public PromotResponseBodyGameInfoAndResource gameInfo;

        public RectTransform rectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = transform as RectTransform;
                }
                return _rectTransform;
            }
        }

        public void InvokeClickEvent()
        {
            onClickEvent.Invoke(this);
        }

        public void SendClickPromotEvent()
        {
            PromotSystemManagers.Instance().AddClickEvent(this);
        }

        public void SendDisplayedPromotEvent()
        {
            SendDisplayedPromotEvent(false);
        }
        public void SendDisplayedPromotEvent(bool checkSendCondition)
        {
            PromotSystemManagers.Instance().AddDisplayedEvent(this, checkSendCondition);
        }


        /// <summary>
        /// Uses the stored record's url, so a record must have been filled first.
        /// </summary>
        public void OpenPromotItem()
        {
            PromotPlatForm.OpenMarketPage(gameInfo.url);
        }

        /// <summary>
        /// The per-slot results are ignored; each call is made only for its side effects on
        /// sprites, events and reloads.
        /// </summary>
        static void CheckDetailInfos<T>(List<T> infos) where T : DetailResourceInfo
        {
            for (int i = 0; i < infos.Count; i++)
            {
                infos[i].CheckInfo();

            }
        }

        /// <summary>
        /// Slots without a loader or resource info are skipped, and duplicate ids are kept.
        /// </summary>
        static void AddResourceIds<T>(ref List<string> resource_ids, List<T> infos) where T : DetailResourceInfo
        {
            for (int i = 0; i < infos.Count; i++)
            {
                if (infos[i].infoLoader != null && infos[i].infoLoader.resourceInfo != null)
                {
                    resource_ids.Add(infos[i].infoLoader.resourceInfo.resource_id);
                }
            }
        }
        /// <summary>
        /// A null record clears every slot's loader; otherwise each slot gets the manager's loader
        /// for the resource of its type.
        /// </summary>
        static void GetInfoLoaders<T>(PromotResponseBodyGameInfoAndResource info, List<T> infos) where T : DetailResourceInfo
        {
            for (int i = 0; i < infos.Count; i++)
            {
                infos[i].infoLoader =
                    info == null ?
                    null :
                    PromotSystemManagers.Instance().GetResourceLoader(true, info.GetResource(infos[i].resourceType, false));
            }
        }

        public void UpdateResourceIds()
        {
            resource_ids.Clear();
            AddResourceIds(ref resource_ids, imageInfos);
            AddResourceIds(ref resource_ids, videoInfos);
        }

        void CheckInfos()
        {
            CheckDetailInfos(imageInfos);
            CheckDetailInfos(videoInfos);
        }

        void Start()
        {
            
        }

        void Update ()
        {
            CheckInfos();
        }
        [ContextMenu("ReFillInfo")]
        public void ReFillInfo()
        {
            this.FillInfo(gameInfo);
        }

        public void FillInfo(PromotResponseBodyGameInfoAndResource info)
        {
            gameInfo = info;
            // The record is stored before this check, so a rejected record still replaces
            // gameInfo. A record is rejected only when both id and name are empty.
            if (gameInfo == null ||
                (string.IsNullOrEmpty(gameInfo.game_id) &&
                string.IsNullOrEmpty(gameInfo.name)))
            {
                PromotDebug.LogError("Null Game Info");
                return;
            }
            GetInfoLoaders(info, imageInfos);
            GetInfoLoaders(info, videoInfos);
            UpdateResourceIds();

            CheckInfos();

            // The rating is divided by 5 to give a fill amount: 4.5 gives 0.9.
            FillInfo(rating_value, (float)info.rating_value / 5F);
            FillInfo(rating_ValueText, info.GetRatingValueShowString());
            FillInfo(gameName, info.name);
            FillInfo(rating_Count, info.GetRatingCountShowString());
            FillInfo(install, info.GetInstallCountShowString());
            FillInfo(price, info.price);
            // Hides every download button, then shows one random button from the free or the paid
            // list.
            SetDownLoadButtons(info.IsFreeDownload());
            SetPlatformType(platformFlags, PromotSystemManagers.Instance().platform);
            SetRandomShowItems();

        }

        public void ClearInfo()
        {
            gameInfo = null;
            GetInfoLoaders<ImageInfo>(null, imageInfos);
            GetInfoLoaders<VideoInfo>(null, videoInfos);
            CheckInfos();
        }

        public void SetRandomShowItems()
        {
            if (randomShowItems.Count > 0)
            {
                // Random.Range with integers excludes the upper bound, so the value lies in [0,
                // n*100) and the modulo maps it into [0, n); with 3 items the index is 0, 1 or 2.
                // Exactly one item is left active.
                int index = Random.Range(0, randomShowItems.Count * 100) % randomShowItems.Count;
                for (int i = 0; i < randomShowItems.Count; i++)
                {
                    SetActive(randomShowItems[i], (i == index));
                }
            }
        }

        public void SetDownLoadButtons(bool isFree)
        {
            List<GameObject> disableList = new List<GameObject>();
            disableList.AddRange(payforDownLoadButtons);
            disableList.AddRange(freeDownLoadButtons);
            if (isFree == false)
            {
                disableList.AddRange(freeDownLoadButtons);
            }
            // An empty chosen list yields null, which the GameObject overload skips, so all
            // buttons stay hidden.
            SetActive(disableList, false);

            SetActive(GetRandomButton(isFree ? freeDownLoadButtons : payforDownLoadButtons), true);
            
        }

        GameObject GetRandomButton(List<GameObject> buttons)
        {
            if(buttons != null && buttons.Count > 0)
            {
                return buttons[Random.Range(0, buttons.Count * 100) % buttons.Count];
            }
            return null;
        }

        public static void FillInfo(Text text, string info)
        {
            if (text != null)
            {
                text.text = info;
            }
        }
        public static void FillInfo(Image image, float fillAmount)
        {
            if (image != null)
            {
                image.fillAmount = fillAmount;
            }
        }

        

        /// <summary>
        /// Every entry is processed, so flags for several entries sharing the target type all show.
        /// </summary>
        public static void SetPlatformType(
            List<PromotPlatformTypeFlags> platformTypeFlags,
            PromotPlatformType targetType)
        {
            for (int i = 0; i < platformTypeFlags.Count; i++)
            {
                SetActive(platformTypeFlags[i].platformFlags, platformTypeFlags[i].platformType == targetType);
            }
        }

        public static void SetActive(List<GameObject> items,bool flag)
        {
            for (int i = 0; i < items.Count; i++)
            {
                SetActive(items[i], flag);
            }
        }
        /// <summary>
        /// Works on the component's GameObject and calls SetActive only when the state would
        /// change.
        /// </summary>
        public static void SetActive<T>(T item, bool flag) where T : Component
        {
            if (item != null && item.gameObject.activeSelf != flag)
            {
                item.gameObject.SetActive(flag);
            }
        }
        public static void SetActive(GameObject item, bool flag)
        {
            if (item != null && item.activeSelf != flag)
            {
                item.SetActive(flag);
            }
        }


        /// <summary>
        /// Toggles the enabled state of each behaviour, skipping nulls and behaviours already in
        /// the wanted state.
        /// </summary>
        public static void SetEnable<T>(List<T> items, bool flag) where T : Behaviour
        {
            for (int i = 0; i < items.Count; i++)
            {
                SetEnable(items[i], flag);
            }
        }
        public static void SetEnable<T>(T item, bool flag) where T : Behaviour
        {
            if (item != null && item.enabled != flag)
            {
                item.enabled =  flag;
            }
        }
    }

}
