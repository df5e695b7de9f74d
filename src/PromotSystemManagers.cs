/*
 * Keeps one manager alive across scenes that fetches a promotion flag and a promoted game list
 * from a server, downloads each game's resources through a throttled loader queue, and hands out
 * random games whose resources are ready to the banner, interstitial, video and more-games items.
 * Control runs from Start into Init, which requests the flag; a flag reply sends a game start
 * event and requests the promoted list, whose reply sorts games into per-format lists, refreshes
 * the ready lists and starts paging through the unpromoted list. Unpromoted pages also supply
 * replacements for promoted games found installed, and each replacement's resources are fetched
 * before it joins the promoted list. Update watches for scene changes to cull installed games, and
 * it polls the resource types whose downloads have finished. Click and display events are batched
 * and sent no more often than a minimum interval, and Init clears nearly all of this state before
 * it requests again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PromotSystem
{
    /// <summary>
    /// A MonoBehaviour singleton; Start marks it DontDestroyOnLoad, and Instance() finds a scene
    /// copy or spawns one from a Resources prefab.
    /// </summary>
    public class PromotSystemManagers : MonoBehaviour
    {
        /// <summary>
        /// Cached singleton; Update also assigns it from the live component, so a manager placed in
        /// a scene registers itself even before anyone calls Instance().
        /// </summary>
        static PromotSystemManagers _instance = null;
        /// <summary>
        /// Cleared once any lookup finds an instance or once the prefab is spawned, so the
        /// Resources prefab is instantiated at most once; after that, if the object is gone,
        /// Instance() returns null instead of spawning again.
        /// </summary>
        static bool firstInit = true;
        /// <summary>
        /// Returns the cached manager, falling back to a scene search and then, only on the very
        /// first miss, to spawning the prefab named after this type.
        /// </summary>
        public static PromotSystemManagers Instance()
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<PromotSystemManagers>();
                if (_instance != null)
                {
                    firstInit = false;
                }

                // Runs even when the search found nothing; RenameInstance does nothing on a null
                // instance.
                RenameInstance();
            }

            if (_instance == null && firstInit)//auto instiate if not find
            {
                firstInit = false;
                // Needs a prefab named exactly like this class inside a Resources folder, with
                // this component on its root object.
                _instance = (GameObject.Instantiate(Resources.Load(GetTargetName())) as GameObject).GetComponent<PromotSystemManagers>();
                RenameInstance();
            }
            return _instance;
        }

        private static void RenameInstance()
        {
            if (_instance != null)
            {
                // Both found and spawned instances get the fixed type name, so the object is
                // recognisable in the hierarchy.
                _instance.gameObject.name = GetTargetName();
            }
        }

        private static string GetTargetName()
        {
            return typeof(PromotSystemManagers).Name;
        }

        [SerializeField]
        private bool debugFlag = false;
        [SerializeField]
        private string nowLoadScene = "";

        //for test
        [SerializeField]
        private bool simulateInstallInEditor = false;
        /// <summary>
        /// In the editor with simulation on, each call independently reports installed with a 25%
        /// chance, so two checks of the same game can disagree. Init(true) turns the flag off in
        /// the editor, so it must be set after Start to take effect, and CheckAndRemoveInstallGames
        /// turns it off after one pass.
        /// </summary>
        public bool IsInstalled(PromotResponseBodyGameInfo gameInfo)
        {
            if (simulateInstallInEditor && Application.isEditor)
            {
                bool installed = false;
                if (UnityEngine.Random.Range(0, 1.0f) < 0.25f)
                {
                    PromotDebug.PrintMessage("Simulate " + gameInfo.name + " is Installed");
                    installed = true;
                }
                return installed;
            }

            return PromotPlatForm.IsInstalled(gameInfo);
        }

        [SerializeField]
        private string _bundle = "";
        /// <summary>
        /// Empty values fall back lazily to the application identifier, and that fallback is
        /// stored, so later reads skip the lookup.
        /// </summary>
        public string bundle
        {
            set
            {
                _bundle = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_bundle))
                {
                    _bundle = Application.identifier;
                }
                return _bundle;
            }
        }
        [SerializeField]
        private PromotPlatformType _platform = PromotPlatformType.Unknown;
        /// <summary>
        /// Unknown triggers detection on first read and the detected value is stored; assigning
        /// Unknown again re-runs detection on the next read.
        /// </summary>
        public PromotPlatformType platform
        {
            set
            {
                _platform = value;
            }
            get
            {
                if (_platform == PromotPlatformType.Unknown)
                {
                    _platform = DetectPromotPlatformType();
                }
                return _platform;
            }
        }

        /// <summary>
        /// Only an iPhone player runtime maps to IOS; the editor, desktop and every other runtime
        /// report Android.
        /// </summary>
        PromotPlatformType DetectPromotPlatformType()
        {
            PromotPlatformType platformType = PromotPlatformType.Android;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                platformType = PromotPlatformType.IOS;//for pc ios simulate
            }
            return platformType;

        }
        [SerializeField]
        private bool _cullInstalledGames = true;
        /// <summary>
        /// The setter is private, so outside code changes this only through SetCullInstallFlag, and
        /// every change is logged with the old and the new value.
        /// </summary>
        public bool cullInstalledGames
        {
            private set
            {
                PromotDebug.PrintMessage("Change cullInstalledGames from :" + cullInstalledGames + " -> To " + value);
                _cullInstalledGames = value;
            }
            get
            {
                return _cullInstalledGames;
            }
        }
        /// <summary>
        /// Seconds that StartReLoadFailResourceDatas waits before it retries a failed download.
        /// </summary>
        [SerializeField]
        int failReconnectDelay = 10;
        /// <summary>
        /// Seconds that CheckAutoFreshResourceReadyGameList waits between refreshes of the ready
        /// lists.
        /// </summary>
        [SerializeField]
        private float autoFreshResourceTypeTimeInterval = 10f;//自動刷新 分批 間格
        [SerializeField]
        private float autoFreshResourceTypeTimeLeft = 0;//每次Justinit Clear
        /// <summary>
        /// Resource types whose loaders finished successfully since the last refresh;
        /// LoadResourceDatas adds to it and FreshResourceReadyGameList empties it.
        /// </summary>
        [SerializeField]
        private List<PromotResourceType> requireAutoFreshResourceTypes = new List<PromotResourceType>();//需要輪詢ＲＥＳＯＵＲＣＥ―Ｒｅａｄｙ的　類別，　每次Justinit　Clear

        //game promot info
        [Header("Promot Flag Infos")]
        public PromotResponseBodyPromotFlag promotFlag = new PromotResponseBodyPromotFlag();
        [Header("Promot Items")]

        [SerializeField]
        PromotBanner currentPromotBannerItem;
        [SerializeField]
        PromotInterstital currentPromotInterstital;
        [SerializeField]
        PromotFullScreenInterstital currentPromotFullScreenInterstital;
        [SerializeField]
        PromotMoregames currentPromotMoregames;
        /// <summary>
        /// True while a more-games item exists and its own GameObject is active.
        /// </summary>
        public bool InShowingPromotMoregames
        {
            get
            {
                return IsInDisplaying<PromotMoregames>(currentPromotMoregames);
            }
        }
        /// <summary>
        /// True while either the normal or the full-screen interstitial item is showing.
        /// </summary>
        public bool InShowingInterstitalTypePromotItem
        {
            get
            {
                return IsInDisplaying<PromotInterstital>(currentPromotInterstital) || IsInDisplaying<PromotFullScreenInterstital>(currentPromotFullScreenInterstital);
            }
        }

        /// <summary>
        /// Uses activeSelf, so an item whose own flag is on counts as displaying even when a parent
        /// object is inactive.
        /// </summary>
        static bool IsInDisplaying<T>(T item) where T : MonoBehaviour
        {
            if (item != null && item.gameObject.activeSelf)
            {
                return true;
            }
            return false;
        }

        [Header("Promot Game Infos")]
        //Promot Game
        [SerializeField]
        PromotResourceType[] promotListResourceTypes = new PromotResourceType[0];
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotGames = new List<PromotResponseBodyGameInfoAndResource>();
        /// <summary>
        /// One ready-info entry per distinct sorted set of resource types, created on demand by
        /// ChechAndGetPromotGameReadyInfo for callers outside the four fixed formats.
        /// </summary>
        [SerializeField]
        private List<PromotResourceReadyInfo> unSpeicalItemResourceReadyInfoList = new List<PromotResourceReadyInfo>();


        /// <summary>
        /// Banner readiness always means a loaded Banner resource; unlike the other format arrays
        /// this one is not serialized.
        /// </summary>
        PromotResourceType[] promotBannerResourceTypes = new PromotResourceType[] { PromotResourceType.Banner };
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotBannerResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();//有包含Banner 資源的列表

        /// <summary>
        /// With an empty type array, CullUnMatchResourceTypesGameList keeps every game and
        /// IsResourceReady reports every game as ready, so the format's ready list matches its
        /// source list. ContainOneTargetResourceType also never matches an empty array, so timed
        /// polling never refreshes such a format.
        /// </summary>
        [SerializeField]
        PromotResourceType[] promotInterstitialResourceTypes = new PromotResourceType[0];
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotInterstitialGames = new List<PromotResponseBodyGameInfoAndResource>();//有包含Interstitial 資源的列表(房子resource中沒有Image or link　也會計算到裡面　在　Get時　在做檢查)
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotInterstitialResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();//有包含Interstitial 資源的列表(房子resource中沒有Image or link　也會計算到裡面　在　Get時　在做檢查)


        [SerializeField]
        PromotResourceType[] promotFullScreenInterstitialResourceTypes = new PromotResourceType[0];
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotFullScreenInterstitialGames = new List<PromotResponseBodyGameInfoAndResource>();
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotFullScreenInterstitialResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();


        /// <summary>
        /// Same empty-array rules as the interstitial types apply to the video format.
        /// </summary>
        [SerializeField]
        PromotResourceType[] promotVideoResourceTypes = new PromotResourceType[0];
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotVideoGames = new List<PromotResponseBodyGameInfoAndResource>();
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotVideoResourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();

        /// <summary>
        /// Filled only by RequestPromotListSuccess when it culls installed games;
        /// CheckAndRemoveInstallGames removes games without recording them here. Entry i is paired
        /// with entry i of promotGames_Addition.
        /// </summary>
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotGames_Installed = new List<PromotResponseBodyGameInfoAndResource>();//會被移開的檢查　這個流程會在loadnewScene時，有更新時，或第一次Request時開始做
        /// <summary>
        /// Unpromoted games chosen to replace the installed ones, held here until their promoted
        /// resources arrive; index i stands in for promotGames_Installed[i].
        /// </summary>
        [SerializeField]
        private List<PromotResponseBodyGameInfoAndResource> promotGames_Addition = new List<PromotResponseBodyGameInfoAndResource>();

        //UnPromot Game
        [Header("UnPromot Game Infos")]
        [SerializeField]
        int unPromotGamesCurrentPage = 1;
        /// <summary>
        /// Page size taken from the first non-empty page; while it is -1, unpromoted callbacks
        /// cannot be served because the slice length is unknown.
        /// </summary>
        [SerializeField]
        int unPromotGamesPageElementCount = -1;
        [SerializeField]
        List<PromotResponseBodyGameInfoAndResource> unPromotGames = new List<PromotResponseBodyGameInfoAndResource>();

        /// <summary>
        /// Unpromoted games are kept only when they carry an Image resource.
        /// </summary>
        PromotResourceType[] unPromotResourceTypes = new PromotResourceType[] { PromotResourceType.Image };

        [Header("Resource Loader Infos")]
        [SerializeField]
        int maxVideoCacheResourceCount = 10;
        [SerializeField]
        int maxImageCacheResourceCount = 200;
        /// <summary>
        /// Only the first N games of a list get loaders created and started on a readiness check;
        /// later games are only checked. Zero or less forces every game.
        /// </summary>
        [SerializeField]
        int preLoadPromotInterstitialResourceCount = 5;
        /// <summary>
        /// Maximum number of downloads in flight at once; zero or less lifts the limit.
        /// </summary>
        [SerializeField]
        int maxResourceLoading = 5;
        /// <summary>
        /// When the count of loaders with expired URLs reaches this value, Init(false) reloads the
        /// list; at zero or one, the first expired URL triggers it.
        /// </summary>
        public int maxExpiresResourceUrlCount;
        [SerializeField]
        List<PromotResourceInfoLoader> inRequestingInfoLoaderList = new List<PromotResourceInfoLoader>();
        [SerializeField]
        List<PromotResourceInfoLoader> waitingInfoLoaderList = new List<PromotResourceInfoLoader>();
        /// <summary>
        /// Loaders grouped by resource type; Init(false) keeps only the successful ones, so
        /// finished downloads survive a partial reset.
        /// </summary>
        public List<PromotResourceInfoLoaderArray> items = new List<PromotResourceInfoLoaderArray>();
        /// <summary>
        /// A download counts as expired only when its error text contains this code and its
        /// response body contains the keyword below.
        /// </summary>
        string expireErrorCode = "403";
        string expireErrorKeyWord = "<Expires>";
        [SerializeField]
        List<PromotResourceInfoLoader> expiresUrlInfoLoaderList = new List<PromotResourceInfoLoader>();

        [Header("Banenr Infos")]
        [SerializeField]
        List<GameObject> lockBannerItems = new List<GameObject>();
        /// <summary>
        /// Goes through IsPromotBannerReady, so reading it can rebuild the banner ready list and
        /// start downloads.
        /// </summary>
        static bool bannerLoaded { get { return Instance().IsPromotBannerReady(); } }
        public static bool IsInShowingBanner()
        {
            // The banner counts as showing only when all four hold: it is wanted, a banner game is
            // ready, no lock is held and a banner item exists.
            return isBannerWantShowNow && bannerLoaded && !Instance().CheckIsLockBanner() && Instance().currentPromotBannerItem != null;
        }

        /// <summary>
        /// Each request is retried at most once per Init; Init resets both flags.
        /// </summary>
        bool hasRetryRequestPromotFlag = false;
        bool hasRetryRequestPromotList = false;

        /// <summary>
        /// Unscaled time of the last click batch send; 0 after Init.
        /// </summary>
        [SerializeField]
        private float preSendClickEventTime = 0;
        [SerializeField]
        private float preSendDisplayEventTime = 0;
        [Header("Resource Promot Events Info"), SerializeField]
        private float minSendEventOffsetTime = 60f;
        /// <summary>
        /// Click events queued but not yet sent; the in-sending list holds the batch in flight, and
        /// a failed batch moves back here.
        /// </summary>
        [SerializeField]
        private List<PromotEventBodyPromotIDs> currentClickEventIds = new List<PromotEventBodyPromotIDs>();
        [SerializeField]
        private List<PromotEventBodyPromotIDs> inSendingClickEventIds = new List<PromotEventBodyPromotIDs>();
        /// <summary>
        /// Display events follow the same queue and in-flight pattern as clicks.
        /// </summary>
        [SerializeField]
        private List<PromotEventBodyPromotIDs> currentDisplayedEventIds = new List<PromotEventBodyPromotIDs>();
        [SerializeField]
        private List<PromotEventBodyPromotIDs> inSendingDisplayedEventIds = new List<PromotEventBodyPromotIDs>();

        [Header("Infos Request Callbacks Methods")]
        [SerializeField]
        List<GetGameInfoRequest> cacheGetPromotGameInfosCallbacks = new List<GetGameInfoRequest>();
        [SerializeField]
        List<GetGameInfoRequest> cacheGetUnPromotGameInfosCallbacks = new List<GetGameInfoRequest>();



        /// <summary>
        /// Guards the edits to the waiting and in-requesting lists made by
        /// StartLoadNextResourceDatas and EndLoadResourceDatas.
        /// </summary>
        static object loaderListLockObj = new object();
        void Start()
        {
            // Keeping the object across scene loads lets Update notice scene changes and lets
            // downloads and callbacks continue through them.
            DontDestroyOnLoad(gameObject);
            SetDebug();
            Init();
        }

        [ContextMenu("SetDebug")]
        void SetDebug()
        {
            SetDebug(debugFlag);
        }

        public static void SetDebug(bool debugFlag)
        {
            PromotDebug.SetDebug(debugFlag);
        }

        void Update()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            // The first frame only records the scene name. A later change runs
            // CheckAndRemoveInstallGames, which stores the new name, so the check runs once per
            // scene change.
            if (string.IsNullOrEmpty(nowLoadScene))
            {
                nowLoadScene = GetCurrentSceneName();
            }
            else if (nowLoadScene != GetCurrentSceneName())
            {
                CheckAndRemoveInstallGames();
            }

            // Runs every frame, but returns at once while no finished resource types are pending.
            CheckAutoFreshResourceReadyGameList();

        }

        [ContextMenu("Init")]
        public void Init()
        {
            Init(true);
        }

        /// <summary>
        /// forceClearAll true is a full reset that drops the flag and all loaders and asks for the
        /// flag again; false keeps the flag and the successful loaders and asks only for the list.
        /// </summary>
        public void Init(bool forceClearAll)
        {
            // Stopping the coroutines first keeps old downloads and server callbacks from
            // finishing into the lists cleared below. A request stopped so never clears the busy
            // flag itself, so it is cleared here.
            StopAllCoroutines();
            ServerConnector.inActioning = false;
            //init cache resource
            if (forceClearAll)
            {
                // The cache directory is trimmed to its limits only on a full reset.
                ClampCacheResourceCount();
            }

            if (forceClearAll && Application.isEditor)
            {
                simulateInstallInEditor = false;
            }

            // Restarting the timer makes the first refresh after a reset wait a full interval.
            autoFreshResourceTypeTimeLeft = autoFreshResourceTypeTimeInterval;
            requireAutoFreshResourceTypes.Clear();

            //trun off item
            if (currentPromotBannerItem != null)
            {
                Destroy(currentPromotBannerItem.gameObject);
            }
            if (currentPromotInterstital != null)
            {
                Destroy(currentPromotInterstital.gameObject);
            }
            if (currentPromotFullScreenInterstital != null)
            {
                Destroy(currentPromotFullScreenInterstital.gameObject);
            }
            if (currentPromotMoregames != null)
            {
                Destroy(currentPromotMoregames.gameObject);
            }

            //clear promot info
            if (forceClearAll)
            {
                // A fresh default flag object replaces the old one, so enablePromot reads its
                // default until the server answers; a partial reset keeps the old flag so the list
                // request can still go out.
                promotFlag = new PromotResponseBodyPromotFlag();
            }
            hasRetryRequestPromotFlag = false;
            hasRetryRequestPromotList = false;
            promotGames.Clear();

            promotBannerResourceReadyGames.Clear();
            promotInterstitialGames.Clear();
            promotInterstitialResourceReadyGames.Clear();

            promotFullScreenInterstitialGames.Clear();
            promotFullScreenInterstitialResourceReadyGames.Clear();

            promotVideoGames.Clear();
            promotVideoResourceReadyGames.Clear();

            promotGames_Installed.Clear();
            promotGames_Addition.Clear();

            // The ready-info entries are emptied but kept, so a caller that still holds one of
            // them as a cached target keeps a valid object.
            for (int i = 0; i < unSpeicalItemResourceReadyInfoList.Count; i++)
            {
                unSpeicalItemResourceReadyInfoList[i].resourceReadyGames.Clear();
            }

            unPromotGamesCurrentPage = 1;
            unPromotGamesPageElementCount = -1;
            unPromotGames.Clear();

            inRequestingInfoLoaderList.Clear();
            waitingInfoLoaderList.Clear();

            expiresUrlInfoLoaderList.Clear();

            if (forceClearAll)
            {
                items.Clear();
            }
            else
            {
                // Drops every loader that did not finish successfully, since their coroutines were
                // just stopped. Example: [Success, Failed, InRequesting, Success] becomes
                // [Success, Success]; j-- keeps the scan on the element that slid into the removed
                // slot.
                for (int i = 0; i < items.Count; i++)
                {
                    List<PromotResourceInfoLoader> loaders = items[i].loaders;
                    for (int j = 0; j < loaders.Count; j++)
                    {
                        if (loaders[j].state != PromotResourceInfoLoaderState.Success)
                        {
                            loaders.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }

            // The banner state is static, so this reset affects every reader of
            // preBannerShowOptions.
            lockBannerItems.Clear();
            isBannerWantShowNow = false;
            preBannerShowOptions = new PromotBannerShowOptions();

            preSendClickEventTime = 0;
            preSendDisplayEventTime = 0;
            currentClickEventIds.Clear();
            inSendingClickEventIds.Clear();
            currentDisplayedEventIds.Clear();
            inSendingDisplayedEventIds.Clear();

            cacheGetPromotGameInfosCallbacks.Clear();
            cacheGetUnPromotGameInfosCallbacks.Clear();


            // A full reset chains flag, then start event, then promoted list; a partial reset goes
            // straight to the list with the current flag.
            if (forceClearAll)
            {
                RequestPromotFlagFromServer();
            }
            else
            {
                RequestPromotListFromServer();
            }
        }

        public void SetCullInstallFlag(bool cullFlag)
        {
            cullInstalledGames = cullFlag;
        }

        /// <summary>
        /// Reports ServerConnector's shared busy flag; GetUnPromotGameInfos checks it to avoid
        /// overlapping page requests.
        /// </summary>
        public bool inActioning()
        {
            return ServerConnector.inActioning;
        }

        /// <summary>
        /// Called when a download succeeds; each type is listed once, however many of its loaders
        /// finish before the next refresh.
        /// </summary>
        void AddNewResourceLoad(PromotResourceType resourceType)
        {
            if (!requireAutoFreshResourceTypes.Contains(resourceType))//AddUnique
            {
                requireAutoFreshResourceTypes.Add(resourceType);
            }
        }
        /// <summary>
        /// The timer counts down only on frames with pending types and is not reset when the list
        /// empties. With an interval of 10 at 60 fps, about 600 frames with pending types pass
        /// before the four ready lists are refreshed.
        /// </summary>
        public void CheckAutoFreshResourceReadyGameList()
        {
            if (requireAutoFreshResourceTypes.Count == 0)
            {
                return;
            }

            if (autoFreshResourceTypeTimeLeft > 0)
            {
                autoFreshResourceTypeTimeLeft -= Time.unscaledDeltaTime;
            }

            if (autoFreshResourceTypeTimeLeft <= 0)
            {
                autoFreshResourceTypeTimeLeft = autoFreshResourceTypeTimeInterval;

                FreshResourceReadyGameList(false);
            }
        }
        /// <summary>
        /// Calls each format's readiness check for its side effect of rebuilding that ready list
        /// and starting downloads. Without forceFresh, only formats whose types overlap the pending
        /// types are touched; the custom type-set lists are never refreshed here.
        /// </summary>
        void FreshResourceReadyGameList(bool forceFresh = true)
        {
            //rarely update around clock
            if (forceFresh || ContainOneTargetResourceType(requireAutoFreshResourceTypes, promotBannerResourceTypes)) IsPromotBannerReady();
            if (forceFresh || ContainOneTargetResourceType(requireAutoFreshResourceTypes, promotInterstitialResourceTypes)) IsPromotInterstitialReady();
            if (forceFresh || ContainOneTargetResourceType(requireAutoFreshResourceTypes, promotFullScreenInterstitialResourceTypes)) IsPromotFullScreenInterstitialReady();
            if (forceFresh || ContainOneTargetResourceType(requireAutoFreshResourceTypes, promotVideoResourceTypes)) IsPromotVideoReady();

            requireAutoFreshResourceTypes.Clear();
        }
        [ContextMenu("ClampCacheResourceCount")]
        public void ClampCacheResourceCount()
        {
            PromotCache.ClaimCachesDirFiles(maxVideoCacheResourceCount, maxImageCacheResourceCount);
        }

        /// <summary>
        /// Picks the loader list for the resource's type, then finds, creates or restarts the
        /// loader there; returns null for a null resource.
        /// </summary>
        public PromotResourceInfoLoader GetResourceLoader(bool forceLoad, PromotResponseBodyResourceInfo resourceInfo)
        {
            if (resourceInfo == null)
            {
                return null;
            }
            List<PromotResourceInfoLoader> targetItems = PromotResourceInfoLoaderArray.GetLoaders(ref items, resourceInfo.resource_type);
            return GetResourceLoader(forceLoad, ref targetItems, resourceInfo);
        }

        /// <summary>
        /// Finds the existing loader for this resource and creates one only when forceLoad is set.
        /// Any loader found is handed to StartLoadResourceDatas even without forceLoad, so a failed
        /// loader is re-queued just by being checked. Successful or in-flight loaders are left
        /// alone there.
        /// </summary>
        public PromotResourceInfoLoader GetResourceLoader(bool forceLoad, ref List<PromotResourceInfoLoader> items, PromotResponseBodyResourceInfo resourceInfo)
        {
            if (resourceInfo == null)
            {
                return null;
            }
            int existIndex = PromotResourceInfoLoader.IndexOf(items, resourceInfo);
            PromotResourceInfoLoader targetLoader = existIndex == -1 ? null : items[existIndex];

            //在取得的時候如果MD5 不同代表此Resource的　URL 會 發生改變　則重新換Image url
            if (targetLoader != null && targetLoader.resourceInfo.md5 != resourceInfo.md5)
            {
                // The MD5 change means new data, so the existing loader is reset with the new info
                // rather than replaced, and its place in the list is kept.
                targetLoader.ResetInfo(resourceInfo);
            }

            if (targetLoader == null && forceLoad)
            {
                targetLoader = new PromotResourceInfoLoader(resourceInfo);
                items.Add(targetLoader);
            }

            //Start Load image
            if (targetLoader != null)
            {
                StartLoadResourceDatas(targetLoader);
            }
            return targetLoader;
        }

        /// <summary>
        /// Downloads one resource, from the local cache path when the loader reports one and
        /// otherwise from its remote URL. It stores the bytes, records the type for the next
        /// ready-list refresh on success, frees the download slot, and then either logs the URL as
        /// expired or starts the next waiting loader.
        /// </summary>
        IEnumerator LoadResourceDatas(PromotResourceInfoLoader infoLoader, float delay)
        {
            if (delay > 0)
            {
                // The loader is marked delayed during the wait, so the slot stays taken but the
                // loader is not reported as requesting yet.
                infoLoader.state = PromotResourceInfoLoaderState.DelayInRequesting;
                yield return new WaitForSeconds(delay);
            }

            infoLoader.state = PromotResourceInfoLoaderState.InRequesting;
            string url = infoLoader.GetCachesDirFilePath();
            if (string.IsNullOrEmpty(url))
            {
                url = infoLoader.resourceInfo.url;
            }
            else
            {
                url = PromotCache.filePathHead + url;
            }
            WWW wwwing = new WWW(url);
            yield return wwwing;
            // An error, null bytes or zero bytes all count as failure; SetData then receives null
            // and is what sets the loader's final state.
            if (!string.IsNullOrEmpty(wwwing.error) || wwwing.bytes == null || wwwing.bytes.Length == 0)
            {
                infoLoader.SetData(null, false);
            }
            else
            {
                infoLoader.SetData(wwwing.bytes, false);
            }

            if (infoLoader.state == PromotResourceInfoLoaderState.Success)
            {
                AddNewResourceLoad(infoLoader.resourceInfo.resource_type); //通知主要loop　要重新拿資料
            }

            EndLoadResourceDatas(infoLoader);

            // For an expired URL no next download is started here. The loader was already put back
            // on the waiting list if it failed, and the expiry count may trigger Init(false).
            if (CheckExpireResourceUrl(wwwing))
            {
                AddExpireResourceUrl(infoLoader);
            }
            else
            {
                StartLoadNextResourceDatas();
            }


        }

        public void StartLoadNextResourceDatas()
        {
            StartLoadNextResourceDatas(false);
        }
        /// <summary>
        /// Starts at most one waiting loader per call, and only when a slot is free. With
        /// reloadFail false, a failed head is moved to the tail when the second loader has not
        /// failed: [F1, A, B] becomes [A, B, F1] and A starts. With [F1, F2, A] nothing starts;
        /// reloadFail true starts F1.
        /// </summary>
        public void StartLoadNextResourceDatas(bool reloadFail)//when start run by loader, check fail first
        {
            lock (loaderListLockObj)
            {
                if (waitingInfoLoaderList.Count > 0)
                {
                    if (maxResourceLoading <= 0 || inRequestingInfoLoaderList.Count < maxResourceLoading)
                    {
                        PromotResourceInfoLoader loader = waitingInfoLoaderList[0];

                        if (!reloadFail && loader.state == PromotResourceInfoLoaderState.Failed)
                        {
                            if (waitingInfoLoaderList.Count > 1 && waitingInfoLoaderList[1].state != PromotResourceInfoLoaderState.Failed)//確保兩個以上才處理
                            {
                                waitingInfoLoaderList.RemoveAt(0);
                                waitingInfoLoaderList.Add(loader);
                                loader = waitingInfoLoaderList[0];
                            }
                        }


                        if (reloadFail || loader.state != PromotResourceInfoLoaderState.Failed)
                        {
                            StartLoadResourceDatas(loader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retries a loader after failReconnectDelay seconds, subject to the same slot limit as any
        /// other start.
        /// </summary>
        public void StartReLoadFailResourceDatas(PromotResourceInfoLoader infoLoader)
        {
            StartLoadResourceDatas(infoLoader, failReconnectDelay);
        }

        void StartLoadResourceDatas(PromotResourceInfoLoader infoLoader)
        {
            StartLoadResourceDatas(infoLoader, 0);
        }
        /// <summary>
        /// Successful loaders and loaders already in flight are skipped. Otherwise the loader
        /// either moves from the waiting list into the in-requesting list and its coroutine starts,
        /// or, when all slots are taken, it is marked delayed and queued.
        /// </summary>
        void StartLoadResourceDatas(PromotResourceInfoLoader infoLoader, float delay)
        {
            if (infoLoader.state == PromotResourceInfoLoaderState.Success || (infoLoader.InRequesting && PromotResourceInfoLoader.Contains(inRequestingInfoLoaderList, infoLoader)))//already Request
            {
                return;
            }

            if (maxResourceLoading <= 0 || inRequestingInfoLoaderList.Count < maxResourceLoading)
            {
                PromotResourceInfoLoader.RemoveWithCheck(ref waitingInfoLoaderList, infoLoader);
                PromotResourceInfoLoader.AddWithCheck(ref inRequestingInfoLoaderList, infoLoader);
                StartCoroutine(LoadResourceDatas(infoLoader, delay));
            }
            else
            {
                infoLoader.state = PromotResourceInfoLoaderState.DelayInRequesting;
                PromotResourceInfoLoader.AddWithCheck(ref waitingInfoLoaderList, infoLoader);
            }
        }

        /// <summary>
        /// Runs only for a final state: a failure goes back to the head of the waiting list, so it
        /// is the first loader met on the next pass, and in both cases the loader frees its slot.
        /// </summary>
        void EndLoadResourceDatas(PromotResourceInfoLoader infoLoader)
        {
            if (infoLoader.state != PromotResourceInfoLoaderState.Success && infoLoader.state != PromotResourceInfoLoaderState.Failed)//not end
            {
                return;
            }


            lock (loaderListLockObj)
            {
                //reload fail

                //add fail loader to first for find first
                if (infoLoader.state != PromotResourceInfoLoaderState.Success)
                {
                    if (!PromotResourceInfoLoader.Contains(waitingInfoLoaderList, infoLoader))
                    {
                        waitingInfoLoaderList.Insert(0, infoLoader);
                    }
                }
                PromotResourceInfoLoader.RemoveWithCheck(ref inRequestingInfoLoaderList, infoLoader);
            }

        }

        /// <summary>
        /// Needs all three conditions together: an error exists, the error text has the expiry
        /// code, and the response body has the expiry keyword.
        /// </summary>
        bool CheckExpireResourceUrl(WWW wwwimg)
        {
            return !string.IsNullOrEmpty(wwwimg.error) && wwwimg.error.Contains(expireErrorCode) && wwwimg.text.Contains(expireErrorKeyWord);
        }

        /// <summary>
        /// Loaders are appended without a duplicate check, so a loader that expires twice counts
        /// twice toward the limit.
        /// </summary>
        void AddExpireResourceUrl(PromotResourceInfoLoader infoLoader)
        {
            expiresUrlInfoLoaderList.Add(infoLoader);
            if (expiresUrlInfoLoaderList.Count >= maxExpiresResourceUrlCount)
            {
                Init(false);
            }
        }

        public void RequestPromotFlagFromServer()
        {
            PromotDebug.PrintMessage("RequestPromotFlagFromServer:", this.gameObject);
            // ServerConnector runs the request as a coroutine on this object, so Init's
            // StopAllCoroutines cancels it.
            StartCoroutine(ServerConnector.RequestGamePromotFlag(bundle, platform, RequestPromotFlagSuccess, RequestPromotFlagFail));
        }

        /// <summary>
        /// A start event is sent for every flag reply, which means once per full Init; the list
        /// request follows whatever the new flag says.
        /// </summary>
        private void RequestPromotFlagSuccess(PromotResponseBodyPromotFlag resultPromotFlag)
        {
            PromotDebug.PrintMessage("RequestPromotFlagSuccess:" + resultPromotFlag.ResponeState(), this.gameObject);
            promotFlag = resultPromotFlag;

            SendGameStartEventToServer();

            RequestPromotListFromServer();

        }

        /// <summary>
        /// The first ordinary failure triggers a single retry. A failure whose text contains both
        /// "code" and "2001" sets the retry flag before the check below, so it is not retried; any
        /// later failure finds the flag already set.
        /// </summary>
        private void RequestPromotFlagFail(string failInfo)
        {
            PromotDebug.LogError("RequestPromotFlagFail:" + failInfo, this.gameObject);

            if (!hasRetryRequestPromotFlag && !string.IsNullOrEmpty(failInfo) && failInfo.Contains("code") && failInfo.Contains("2001"))
            {
                hasRetryRequestPromotFlag = true;
            }

            if (!hasRetryRequestPromotFlag)
            {
                hasRetryRequestPromotFlag = true;
                PromotDebug.PrintMessage("Retry RequestPromotFlagFromServer");
                RequestPromotFlagFromServer();//try Again
            }
        }

        /// <summary>
        /// With promotion disabled, the fail handler runs directly; it does not retry, because its
        /// own enablePromot check fails too.
        /// </summary>
        public void RequestPromotListFromServer()
        {
            PromotDebug.PrintMessage("RequestPromotListFromServer:", this.gameObject);
            if (enablePromot)
            {
                StartCoroutine(ServerConnector.RequestPromotGameList(bundle, platform, RequestPromotListSuccess, RequestPromotListFail, promotListResourceTypes));
            }
            else
            {
                RequestPromotListFail(PromotDebug.HasDisablePromot);
            }
        }

        /// <summary>
        /// Reads and writes the current flag object's enable_promote_other field.
        /// </summary>
        public bool enablePromot
        {
            private set
            {
                promotFlag.enable_promote_other = value;
            }
            get
            {
                return promotFlag.enable_promote_other;
            }
        }

        /// <summary>
        /// Reports zero while promotion is disabled, even if games are still held.
        /// </summary>
        public int promotGamesCount
        {
            get
            {
                if (!enablePromot)
                {
                    return 0;
                }

                return promotGames.Count;
            }
        }
        public bool hasLoadPromotGameList
        {
            get
            {
                return promotGamesCount > 0;
            }
        }

        /// <summary>
        /// Checks the first gameCount promoted games, creating and starting their loaders, and
        /// returns false at the first game that is not fully loaded. An empty list or a gameCount
        /// of 0 returns true.
        /// </summary>
        public bool IsPromotResourceReady(int gameCount, PromotResourceType[] resourceTypes)
        {
            for (int i = 0; i < promotGames.Count && i < gameCount; i++)
            {
                if (!IsResourceReady(true, promotGames[i], resourceTypes))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsPromotResourceReady(PromotResourceType[] resourceTypes)
        {
            PromotResourceReadyInfo target = null;
            return IsPromotResourceReady(ref target, resourceTypes);
        }

        /// <summary>
        /// Resolves, or creates, the ready-info entry for this type set through the ref target, so
        /// a caller that keeps it can skip the lookup next time. A disabled flag or an empty type
        /// set returns false.
        /// </summary>
        public bool IsPromotResourceReady(ref PromotResourceReadyInfo target, PromotResourceType[] resourceTypes)
        {
            if (!enablePromot || resourceTypes == null || resourceTypes.Length == 0)
            {
                return false;
            }
            CheckTargetTypeGroup(ref target, resourceTypes);
            return IsPromotReady(target.resourceReadyGames, ref target, resourceTypes, GetPromotResourceInfo);
        }

        public PromotResponseBodyGameInfoAndResource GetPromotResourceInfo(ref PromotResourceReadyInfo target, PromotResourceType[] resourceTypes, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotResourceInfo(ref target, true, resourceTypes, cullItem);
        }
        /// <summary>
        /// Custom type sets always draw from the full promoted game list and use the same preload
        /// count as the fixed formats.
        /// </summary>
        public PromotResponseBodyGameInfoAndResource GetPromotResourceInfo(ref PromotResourceReadyInfo target, bool requireReady, PromotResourceType[] resourceTypes, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            CheckTargetTypeGroup(ref target, resourceTypes);
            return GetPromotInfo(requireReady, cullItem, preLoadPromotInterstitialResourceCount, promotGames, ref target.resourceReadyGames, resourceTypes);
        }

        /// <summary>
        /// Keeps the caller's target only when its types match this array element for element and
        /// in order; otherwise the shared list is searched.
        /// </summary>
        private void CheckTargetTypeGroup(ref PromotResourceReadyInfo target, PromotResourceType[] resourceTypes)
        {
            if (target == null || !CheckSameResourceTypesArray(target.resourceTypes, resourceTypes))
            {
                target = ChechAndGetPromotGameReadyInfo(resourceTypes);
            }
        }

        public PromotResourceReadyInfo ChechAndGetPromotGameReadyInfo(PromotResourceType[] resourceTypes)
        {
            return ChechAndGetPromotGameReadyInfo(ref unSpeicalItemResourceReadyInfoList, resourceTypes);
        }

        /// <summary>
        /// Sorts the caller's array in place so it matches the sorted stored lists; two arrays
        /// holding the same types in a different order therefore resolve to the same entry. A null
        /// or empty array returns null without creating anything.
        /// </summary>
        public static PromotResourceReadyInfo ChechAndGetPromotGameReadyInfo(ref List<PromotResourceReadyInfo> list, PromotResourceType[] resourceTypes)
        {
            PromotResourceReadyInfo target = null;
            if (resourceTypes == null || resourceTypes.Length == 0)
            {
                return target;
            }
            if (resourceTypes.Length > 1)
            {
                Array.Sort(resourceTypes);
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (CheckSameResourceTypesArray(list[i].resourceTypes, resourceTypes))
                {
                    target = list[i];
                }
            }

            if (target == null)
            {
                target = new PromotResourceReadyInfo();
                target.resourceTypes.AddRange(resourceTypes);
                list.Add(target);
            }
            return target;
        }

        /// <summary>
        /// An element-by-element comparison that depends on order, which is why
        /// ChechAndGetPromotGameReadyInfo sorts before it compares.
        /// </summary>
        public static bool CheckSameResourceTypesArray(List<PromotResourceType> array1, PromotResourceType[] array2)
        {
            if (array1.Count != array2.Length)
            {
                return false;
            }
            for (int i = 0; i < array2.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The returned index into promotGames_Addition also addresses the paired installed game in
        /// promotGames_Installed.
        /// </summary>
        int GetAdditionGameIndex(string game_id)
        {
            for (int i = 0; i < promotGames_Addition.Count; i++)
            {
                if (game_id == promotGames_Addition[i].game_id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes destroyed lockers first, so an object that was destroyed without calling
        /// UnLockBanner stops holding the lock.
        /// </summary>
        private bool CheckIsLockBanner()
        {
            bool isLock = false;

            ClearNullLockBannerItems();

            if (lockBannerItems.Count > 0)
            {
                isLock = true;
            }
            return isLock;
        }

        private void ClearNullLockBannerItems()
        {
            for (int i = 0; i < lockBannerItems.Count; i++)
            {
                if (lockBannerItems[i] == null)
                {
                    lockBannerItems.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Rebuilds every per-format list from a fresh promoted list, then pages the unpromoted
        /// list. The whole body is inside a try, so an exception is logged and the remaining steps,
        /// including the unpromoted request, are skipped.
        /// </summary>
        private void RequestPromotListSuccess(PromotResponseBodyOnPromotGames resultPromotGames)
        {

            try
            {
                promotGames.Clear();
                promotGames_Installed.Clear();

                int count = 0;
                if (resultPromotGames.inner_games != null)
                {
                    count += resultPromotGames.inner_games.Count;
                    promotGames.AddRange(resultPromotGames.inner_games);
                }
                if (resultPromotGames.ext_games != null)
                {
                    count += resultPromotGames.ext_games.Count;
                    promotGames.AddRange(resultPromotGames.ext_games);
                }
                PromotDebug.PrintMessage("RequestPromotListSuccess:" + resultPromotGames.ResponeState() + ", game count:" + count, this.gameObject);

                // Installed games move to promotGames_Installed in list order, so each one becomes
                // a slot for a later unpromoted replacement.
                if (cullInstalledGames)
                {
                    for (int i = 0; i < promotGames.Count; i++)
                    {
                        if (IsInstalled(promotGames[i]))
                        {
                            promotGames_Installed.Add(promotGames[i]);
                            promotGames.RemoveAt(i);
                            i--;
                        }
                    }
                }


                // Interstitial sources are the games flagged for interstitials, or every game when
                // none is flagged: with 5 games and 2 flagged the list has 2; with none flagged it
                // has all 5.
                promotInterstitialGames.Clear();
                for (int i = 0; i < promotGames.Count; i++)
                {
                    if (promotGames[i].interstitial)
                    {
                        promotInterstitialGames.Add(promotGames[i]);
                    }
                }

                if (promotInterstitialGames.Count == 0)
                {
                    promotInterstitialGames.AddRange(promotGames);
                }

                promotFullScreenInterstitialGames.Clear();
                // Full-screen and video start from the same interstitial set, and each is then
                // culled by its own required types.
                promotFullScreenInterstitialGames.AddRange(promotInterstitialGames);

                promotVideoGames.Clear();
                promotVideoGames.AddRange(promotInterstitialGames);


                CullUnMatchResourceTypesGameList(ref promotInterstitialGames, promotInterstitialResourceTypes);
                CullUnMatchResourceTypesGameList(ref promotFullScreenInterstitialGames, promotFullScreenInterstitialResourceTypes);
                CullUnMatchResourceTypesGameList(ref promotVideoGames, promotVideoResourceTypes);

                //mark resource is ready
                promotBannerResourceReadyGames.Clear();
                promotInterstitialResourceReadyGames.Clear();
                promotFullScreenInterstitialResourceReadyGames.Clear();
                promotVideoResourceReadyGames.Clear();
                FreshResourceReadyGameList(true);

                RequestUnPromotListFromServer();
            }
            catch (Exception e)
            {
                PromotDebug.LogError("Callback Excute Error:" + e.Message);
            }

        }


        /// <summary>
        /// Retries once per Init, and only while promotion is enabled.
        /// </summary>
        private void RequestPromotListFail(string failInfo)
        {
            PromotDebug.LogError("RequestPromotListFail:" + failInfo, this.gameObject);
            if (enablePromot && !hasRetryRequestPromotList)
            {
                hasRetryRequestPromotList = true;
                PromotDebug.PrintMessage("Retry RequestPromotListFromServer");
                RequestPromotListFromServer();
            }
        }

        [ContextMenu("CheckAndRemoveInstallGames")]
        public void CheckAndRemoveInstallGames()
        {
            nowLoadScene = GetCurrentSceneName();

            if (!cullInstalledGames)
            {
                return;
            }

            if (!enablePromot || promotGames.Count == 0)
            {
                PromotDebug.PrintMessage("CheckAndRemoveInstallGameCount :  enablePromot -> " + enablePromot + " -> promotGames count -> " + promotGames.Count);
                return;
            }
            //get count
            List<string> removeGameIds = new List<string>();

            for (int i = 0; i < promotGames.Count; i++)
            {
                if (IsInstalled(promotGames[i]))
                {
                    removeGameIds.Add(promotGames[i].game_id);
                }
            }

            // Turning simulation off here limits the editor's random installs to a single pass.
            simulateInstallInEditor = false;

            for (int i = 0; i < removeGameIds.Count; i++)
            {
                RemoveInstallGameFromList(ref promotGames, removeGameIds[i]);
                RemoveInstallGameFromList(ref promotBannerResourceReadyGames, removeGameIds[i]);

                RemoveInstallGameFromList(ref promotInterstitialGames, removeGameIds[i]);
                RemoveInstallGameFromList(ref promotInterstitialResourceReadyGames, removeGameIds[i]);

                RemoveInstallGameFromList(ref promotFullScreenInterstitialGames, removeGameIds[i]);
                RemoveInstallGameFromList(ref promotFullScreenInterstitialResourceReadyGames, removeGameIds[i]);

                RemoveInstallGameFromList(ref promotVideoGames, removeGameIds[i]);
                RemoveInstallGameFromList(ref promotVideoResourceReadyGames, removeGameIds[i]);
            }
            PromotDebug.PrintMessage("CheckAndRemoveInstallGames : Remove Count :" + removeGameIds.Count);
            // If removing installed games empties the promoted list, a partial reset requests the
            // list again while keeping the successful downloads.
            if (removeGameIds.Count > 0 && promotGames.Count == 0)
            {
                PromotDebug.LogError("CheckAndRemoveInstallGames : Empty Game List -->  Init :");
                Init(false);
            }
        }

        static string GetCurrentSceneName()
        {
            return SceneManager.GetActiveScene().name;
        }

        /// <summary>
        /// Removes every entry with this id, not just the first one.
        /// </summary>
        public static void RemoveInstallGameFromList(ref List<PromotResponseBodyGameInfoAndResource> list, string gameid)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].game_id == gameid)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// The page counter doubles as the end marker: -1 means an empty page has come back.
        /// </summary>
        public bool HasReachUnPromotListEnd()
        {
            return unPromotGamesCurrentPage == -1;
        }
        /// <summary>
        /// Requests the current page; once the list has ended or promotion is disabled, it goes
        /// straight to the fail handler, which only logs.
        /// </summary>
        public void RequestUnPromotListFromServer()
        {
            PromotDebug.PrintMessage("RequestUnPromotListFromServer : target Page " + unPromotGamesCurrentPage, this.gameObject);
            if (enablePromot)
            {
                if (!HasReachUnPromotListEnd())
                {
                    StartCoroutine(ServerConnector.RequestUnPromotGameList(bundle, platform, unPromotGamesCurrentPage, RequestUnPromotListSuccess, RequestUnPromotListFail, unPromotResourceTypes));
                }
                else
                {
                    RequestUnPromotListFail(PromotDebug.HasReachTheEnd);
                }
            }
            else
            {
                RequestUnPromotListFail(PromotDebug.HasDisablePromot);
            }
        }

        /// <summary>
        /// An empty page ends the list. Otherwise the page counter advances, the page is culled by
        /// required types and installed state, some games may be taken as replacements for
        /// installed promoted games, and the rest are appended to unPromotGames. Waiting unpromoted
        /// callbacks are then served, and another page is requested while any remain.
        /// </summary>
        private void RequestUnPromotListSuccess(PromotResponseBodyUnPromotGames resultUnPromotGames)
        {
            try
            {
                List<PromotResponseBodyGameInfoAndResource> pageCacheGames = new List<PromotResponseBodyGameInfoAndResource>();
                if (resultUnPromotGames.games != null && resultUnPromotGames.games.Count != 0)
                {
                    pageCacheGames.AddRange(resultUnPromotGames.games);
                }

                PromotDebug.PrintMessage("GetUnPromotListSuccess:" + resultUnPromotGames.ResponeState() + ", current page :" + unPromotGamesCurrentPage + ", game Count :" + pageCacheGames.Count, this.gameObject);

                if (pageCacheGames.Count == 0)
                {
                    PromotDebug.PrintMessage("RequestUnPromotListSuccess Reach End page :" + unPromotGamesCurrentPage, this.gameObject);
                    unPromotGamesCurrentPage = -1;//End Of List
                }
                else
                {
                    unPromotGamesCurrentPage++;
                    // Only the first non-empty page fixes the page size; a shorter last page does
                    // not change it.
                    if (unPromotGamesPageElementCount <= 0)//確保只有第一次取得時有操作
                    {
                        unPromotGamesPageElementCount = pageCacheGames.Count;
                    }

                    CullUnMatchResourceTypesGameList(ref pageCacheGames, unPromotResourceTypes);//確保他有擁有必須包含的資源類別

                    //remove install games
                    if (cullInstalledGames)
                    {
                        for (int i = 0; i < pageCacheGames.Count; i++)
                        {
                            if (IsInstalled(pageCacheGames[i]))
                            {
                                pageCacheGames.RemoveAt(i);
                                i--;
                            }
                        }
                    }

                    //replace unpromot game to promot index
                    if (promotGames_Installed.Count > promotGames_Addition.Count && pageCacheGames.Count > 0)
                    {
                        List<PromotResponseBodyGameInfoAndResource> additionGames = new List<PromotResponseBodyGameInfoAndResource>();

                        int prePromotGames_AdditionCount = promotGames_Addition.Count;

                        List<int> removeUnPromotGamesIndex = new List<int>();
                        for (int i = prePromotGames_AdditionCount; i < promotGames_Installed.Count && (i - prePromotGames_AdditionCount) < pageCacheGames.Count; i++)
                        {
                            int curGameIndex = i - prePromotGames_AdditionCount;
                            try
                            {
                                if (cullInstalledGames)
                                {
                                    if (!IsInstalled(pageCacheGames[curGameIndex]))//不需要管　else　因為要 stafi固定累加ａｄｄｉｔｉｏｎ　否則　ａｄｄｉｔｉｏｎ　ｇａｍｅｓ　要清除
                                    {
                                        PromotDebug.PrintMessage("Replace Promot Target :" + promotGames_Installed[i].ToString() + " with :" + pageCacheGames[curGameIndex].ToString());

                                        promotGames_Addition.Add(pageCacheGames[curGameIndex]);
                                        additionGames.Add(pageCacheGames[curGameIndex]);
                                        removeUnPromotGamesIndex.Add(curGameIndex);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                PromotDebug.LogError("Deal Addition Game Error At " + pageCacheGames[curGameIndex].name + ", Error:" + e.Message);
                            }

                        }


                        // The collected indices are ascending, so removing from the back keeps the
                        // earlier indices valid.
                        for (int i = removeUnPromotGamesIndex.Count - 1; i >= 0; i--)
                        {
                            pageCacheGames.RemoveAt(removeUnPromotGamesIndex[i]);
                        }

                        if (additionGames.Count > 0)
                        {
                            RequestAdditionResourceFromServer(additionGames);
                        }
                        else
                        {
                            // With no replacement to fetch, the promoted list is final, so the
                            // waiting promoted callbacks are served now.
                            InvokePromotGameInfosCallback();//被檢查為已安裝的遊戲　已經拿到推廣內容
                        }
                    }
                    else
                    {
                        InvokePromotGameInfosCallback();
                    }

                    unPromotGames.AddRange(pageCacheGames);
                }
                // This also runs after the ending empty page, which lets requests near the end
                // receive their last slice and the null end notice.
                InvokeUnPromotGameInfosCallback();

                // Keeps requesting pages, one reply at a time, until no unpromoted request is left
                // waiting or the list ends.
                if (cacheGetUnPromotGameInfosCallbacks.Count != 0)//仍有倒數在等待回傳
                {
                    RequestUnPromotListFromServer();
                }
            }
            catch (Exception e)
            {
                PromotDebug.LogError("RequestUnPromotListSuccess Error:" + e.Message, this.gameObject);
            }
        }

        /// <summary>
        /// No retry follows a failure; waiting unpromoted requests stay queued until a later page
        /// request succeeds.
        /// </summary>
        private void RequestUnPromotListFail(string failInfo)
        {
            PromotDebug.LogError("RequestUnPromotListFail:" + failInfo, this.gameObject);
        }

        /// <summary>
        /// Removes each game that lacks any one of the given types; an empty array keeps every
        /// game.
        /// </summary>
        public static void CullUnMatchResourceTypesGameList(ref List<PromotResponseBodyGameInfoAndResource> list, params PromotResourceType[] array)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (!ContainTargetResourceTypes(list[i], array))
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Every listed type must yield a resource; an empty array returns true.
        /// </summary>
        public static bool ContainTargetResourceTypes(PromotResponseBodyGameInfoAndResource info, params PromotResourceType[] array)
        {
            bool containsAll = true;
            for (int i = 0; i < array.Length; i++)
            {
                if (info.GetResource(array[i], true) == null)
                {
                    containsAll = false;
                    break;
                }
            }
            return containsAll;
        }

        /// <summary>
        /// True when the two sets share at least one type; an empty array always returns false.
        /// </summary>
        public static bool ContainOneTargetResourceType(List<PromotResourceType> targetTypes, PromotResourceType[] array)
        {
            bool contain = false;
            for (int i = 0; i < array.Length; i++)
            {
                if (targetTypes.Contains(array[i]))
                {
                    contain = true;
                    break;
                }
            }
            return contain;
        }

        /// <summary>
        /// Asks the server for each replacement game's resources of the promoted-list types,
        /// converted to their string names; with promotion disabled, the fail path returns the
        /// games to the unpromoted list.
        /// </summary>
        private void RequestAdditionResourceFromServer(List<PromotResponseBodyGameInfoAndResource> addition)
        {
            if (enablePromot)
            {
                List<string> strType = JsonCustom.EnumIntToString(promotListResourceTypes);

                List<PromotRequestBodyGameResource> requestDatas = new List<PromotRequestBodyGameResource>();
                for (int i = 0; i < addition.Count; i++)
                {
                    requestDatas.Add(new PromotRequestBodyGameResource(addition[i].game_id, strType));
                }
                StartCoroutine(ServerConnector.RequestGamePromotResources(RequestAdditionResourceSuccess, RequestAdditionResourceFail, requestDatas.ToArray()));
            }
            else
            {
                RequestAdditionResourceFail(PromotDebug.HasDisablePromot);
            }
        }

        /// <summary>
        /// Matches each result to its replacement by game id. A replacement that carries every
        /// promoted-list type gets the returned resources and joins promotGames; otherwise it
        /// returns to unPromotGames. Either way the pair is removed at the same index from both
        /// lists, keeping them aligned.
        /// </summary>
        private void RequestAdditionResourceSuccess(PromotResponseBodyAdditionPromotGames AdditionGames)
        {
            try
            {
                List<PromotResponseBodyGameInfoAndResource> AdditionGamesList = new List<PromotResponseBodyGameInfoAndResource>();

                if (AdditionGames.results != null && AdditionGames.results.Count > 0)
                {
                    AdditionGamesList.AddRange(AdditionGames.results);
                }

                PromotDebug.PrintMessage("RequestAdditionResourceSuccess: result count " + AdditionGamesList.Count + " old Promot Game Count " + promotGames.Count, this.gameObject);

                for (int i = 0; i < AdditionGamesList.Count; i++)
                {
                    int targetIndex = GetAdditionGameIndex(AdditionGamesList[i].game_id);
                    if (targetIndex != -1)
                    {
                        try
                        {
                            if (ContainTargetResourceTypes(AdditionGamesList[i], promotListResourceTypes))
                            {
                                PromotResponseBodyGameInfoAndResource item = promotGames_Addition[targetIndex];
                                item.resources.Clear();
                                item.resources.AddRange(AdditionGamesList[i].resources);
                                // Only promotGames gains the game; the per-format source lists are
                                // not rebuilt here. The next GetPromotBannerInfo call sees the
                                // changed count and rebuilds the banner ready list.
                                promotGames.Add(item);

                                PromotDebug.PrintMessage("Replace Promot Success :" + promotGames_Installed[targetIndex].ToString() + " with :" + item.ToString());
                            }
                            else
                            {
                                PromotDebug.LogError("Replace Promot Fail, Un Contain Promot Resource Type return back to unPromot " + promotGames_Addition[targetIndex].name);
                                unPromotGames.Add(promotGames_Addition[targetIndex]);
                            }

                            promotGames_Addition.RemoveAt(targetIndex);
                            promotGames_Installed.RemoveAt(targetIndex);
                        }
                        catch (Exception e)
                        {
                            PromotDebug.LogError("Error Deal Addition Game Id:" + AdditionGamesList[i].game_id + "->" + e.Message, this.gameObject);
                        }
                    }
                    else
                    {
                        PromotDebug.LogError("Unknow Addition Game Id:" + AdditionGamesList[i].game_id, this.gameObject);
                    }
                }

                InvokePromotGameInfosCallback();//拿到新的Promot 跟　遊戲資料
            }
            catch (Exception e)
            {
                PromotDebug.LogError("RequestAdditionResourceSuccess exception:" + e.Message, this.gameObject);
            }
        }

        /// <summary>
        /// The reverse loop with Insert(0) keeps the original order: [x, y] is inserted as y then
        /// x, leaving [x, y, ...]. The installed slots are kept, so a later page can try to fill
        /// them again.
        /// </summary>
        private void RequestAdditionResourceFail(string failInfo)
        {
            PromotDebug.LogError("RequestAdditionResourceFail:" + failInfo, this.gameObject);

            //add to unPromot list
            for (int i = promotGames_Addition.Count - 1; i >= 0; i--)
            {
                unPromotGames.Insert(0, promotGames_Addition[i]);
            }
            promotGames_Addition.Clear();
        }

        private void SendGameStartEventToServer()
        {
            StartCoroutine(ServerConnector.SendGameStartEvent(bundle, platform, SendGameStartEventSuccess, SendGameStartEventFail, false));
        }

        private void SendGameStartEventSuccess(PromotResponseBodyMessage respone)
        {
            PromotDebug.PrintMessage("SendGameStartEventSuccess:" + respone.ToString());
        }

        private void SendGameStartEventFail(string failInfo)
        {
            PromotDebug.LogError("SendGameStartEventFail:" + failInfo);
        }

        /// <summary>
        /// Queues the click, then tries to send at once; within the minimum interval it stays
        /// queued for a later send.
        /// </summary>
        public void AddClickEvent(PromotDetailFillItem item)
        {
            AddPromotEvents(ref currentClickEventIds, item);
            SendClickEventToServer();
        }

        private void SendClickEventToServer()
        {
            SendPromotEventsToServer(ref preSendClickEventTime, minSendEventOffsetTime, ref currentClickEventIds, ref inSendingClickEventIds, SendClickEventCoroutine);
        }

        private void SendClickEventCoroutine()
        {
            StartCoroutine(ServerConnector.SendClickEvenst(SendClickEventSuccess, SendClickEventFail, false, inSendingClickEventIds.ToArray()));
        }

        private void SendClickEventSuccess(PromotResponseBodyMessage respone)
        {
            SendPromotEventsSuccess(ref inSendingClickEventIds, SendClickEventSuccess, respone);
        }

        private void SendClickEventFail(string failInfo)
        {
            SendPromotEventsFail(ref currentClickEventIds, ref inSendingClickEventIds, SendClickEventFail, failInfo);
        }

        public void AddDisplayedEvent(PromotDetailFillItem item)
        {
            AddDisplayedEvent(item, false);
        }
        /// <summary>
        /// Display events are only queued unless checkSendCondition is true, so the one-argument
        /// overload never sends by itself.
        /// </summary>
        public void AddDisplayedEvent(PromotDetailFillItem item, bool checkSendCondition)
        {
            AddPromotEvents(ref currentDisplayedEventIds, item);
            if (checkSendCondition)
            {
                SendDisplayedEventToServer();
            }
        }

        private void SendDisplayedEventToServer()
        {
            SendPromotEventsToServer(ref preSendDisplayEventTime, minSendEventOffsetTime, ref currentDisplayedEventIds, ref inSendingDisplayedEventIds, SendDisplayedEventCoroutine);
        }

        private void SendDisplayedEventCoroutine()
        {
            StartCoroutine(ServerConnector.SendDisplayedEvenst(SendDisplayedEventSuccess, SendDisplayedEventFail, false, inSendingDisplayedEventIds.ToArray()));
        }

        private void SendDisplayedEventSuccess(PromotResponseBodyMessage respone)
        {
            SendPromotEventsSuccess(ref inSendingDisplayedEventIds, SendDisplayedEventSuccess, respone);
        }

        private void SendDisplayedEventFail(string failInfo)
        {
            SendPromotEventsFail(ref currentDisplayedEventIds, ref inSendingDisplayedEventIds, SendDisplayedEventFail, failInfo);
        }

        /// <summary>
        /// Items without resource ids are logged and dropped, never queued.
        /// </summary>
        private static void AddPromotEvents(ref List<PromotEventBodyPromotIDs> currentEventIds, PromotDetailFillItem item)
        {
            if (item.resource_ids.Count <= 0)
            {
                PromotDebug.LogError(string.Format("{0} -> Null Promot Event Resource Ids of {0}, ", item.gameInfo.name), item.gameObject);
                return;
            }
            currentEventIds.Add(new PromotEventBodyPromotIDs(item));
        }

        /// <summary>
        /// Sends only when the last send was at least minSendEventOffset seconds ago. With 60, a
        /// send at 100 blocks until 160: at 130, 100 &gt; 70 skips. Because the time starts at 0,
        /// nothing is sent during the first 60 seconds of unscaled time. The queue moves onto any
        /// batch still in flight before the send starts.
        /// </summary>
        private static void SendPromotEventsToServer(ref float lastSendTime, float minSendEventOffset, ref List<PromotEventBodyPromotIDs> currentEventIds, ref List<PromotEventBodyPromotIDs> inSendingEventIds, System.Action coroutineAction)
        {
            if (lastSendTime > Time.unscaledTime - minSendEventOffset)
            {
                return;
            }
            lastSendTime = Time.unscaledTime;

            inSendingEventIds.AddRange(currentEventIds);
            currentEventIds.Clear();

            coroutineAction.Invoke();
        }

        /// <summary>
        /// On success the in-flight batch, passed in as currentEventIds, is emptied; the callback
        /// is used only for its name in the log.
        /// </summary>
        private static void SendPromotEventsSuccess(ref List<PromotEventBodyPromotIDs> currentEventIds, System.Action<PromotResponseBodyMessage> successCallback, PromotResponseBodyMessage respone)
        {
            currentEventIds.Clear();
            PromotDebug.Log(successCallback.Method.Name + ":" + respone.ToString());
        }

        /// <summary>
        /// On failure the in-flight batch returns to the queue, so the next allowed send includes
        /// it again.
        /// </summary>
        private static void SendPromotEventsFail(ref List<PromotEventBodyPromotIDs> currentEventIds, ref List<PromotEventBodyPromotIDs> inSendingEventIds, System.Action<string> faillCallback, string failInfo)
        {
            currentEventIds.AddRange(inSendingEventIds);
            inSendingEventIds.Clear();
            PromotDebug.LogError(faillCallback.Method.Name + ":" + failInfo);
        }

        //Promot Get
        public PromotResponseBodyGameInfoAndResource GetPromotBannerInfo(PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotBannerInfo(true, cullItem);
        }
        /// <summary>
        /// The banner draws from the full promoted list, while the other formats use their own
        /// source lists.
        /// </summary>
        public PromotResponseBodyGameInfoAndResource GetPromotBannerInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, cullItem, preLoadPromotInterstitialResourceCount, promotGames, ref promotBannerResourceReadyGames, promotBannerResourceTypes);
        }




        public PromotResponseBodyGameInfoAndResource GetPromotInterstitialInfo(PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInterstitialInfo(true, cullItem);
        }
        public PromotResponseBodyGameInfoAndResource GetPromotInterstitialInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, cullItem, preLoadPromotInterstitialResourceCount, promotInterstitialGames, ref promotInterstitialResourceReadyGames, promotInterstitialResourceTypes);
        }




        public PromotResponseBodyGameInfoAndResource GetPromotFullScreenInterstitialInfo(PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotFullScreenInterstitialInfo(true, cullItem);
        }
        public PromotResponseBodyGameInfoAndResource GetPromotFullScreenInterstitialInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, cullItem, preLoadPromotInterstitialResourceCount, promotFullScreenInterstitialGames, ref promotFullScreenInterstitialResourceReadyGames, promotFullScreenInterstitialResourceTypes);
        }



        public PromotResponseBodyGameInfoAndResource GetPromotVideoInfo(PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotVideoInfo(true, cullItem);
        }
        public PromotResponseBodyGameInfoAndResource GetPromotVideoInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem = null)
        {
            return GetPromotInfo(requireReady, cullItem, preLoadPromotInterstitialResourceCount, promotVideoGames, ref promotVideoResourceReadyGames, promotVideoResourceTypes);
        }


        //Promot Ready

        public bool IsPromotBannerReady()
        {
            return enablePromot && IsPromotReady(promotBannerResourceReadyGames, GetPromotBannerInfo);
        }

        public bool IsPromotInterstitialReady()
        {
            return enablePromot && IsPromotReady(promotInterstitialResourceReadyGames, GetPromotInterstitialInfo);
        }

        public bool IsPromotFullScreenInterstitialReady()
        {
            return enablePromot && IsPromotReady(promotFullScreenInterstitialResourceReadyGames, GetPromotFullScreenInterstitialInfo);
        }

        public bool IsPromotVideoReady()
        {
            return enablePromot && IsPromotReady(promotVideoResourceReadyGames, GetPromotVideoInfo);
        }

        public delegate PromotResponseBodyGameInfoAndResource GetPromotGameFunc(PromotResponseBodyGameInfoAndResource cullItem = null);
        public delegate PromotResponseBodyGameInfoAndResource GetPromotGameFunc2(ref PromotResourceReadyInfo target, PromotResourceType[] resourceTypes, PromotResponseBodyGameInfoAndResource cullItem = null);
        /// <summary>
        /// A non-empty ready list returns true at once without refreshing, so through this path a
        /// ready list is rebuilt only while it is empty.
        /// </summary>
        public bool IsPromotReady(List<PromotResponseBodyGameInfoAndResource> list, GetPromotGameFunc getGameFunc)
        {
            bool isReady = false;
            if (list.Count > 0)
            {
                isReady = true;
            }

            if (!isReady)//有可能已經裝到一半自動停下，在下一個progress再接回來相同Resource
            {
                isReady = getGameFunc() != null;
            }

            return isReady;
        }

        public bool IsPromotReady(List<PromotResponseBodyGameInfoAndResource> list, ref PromotResourceReadyInfo target, PromotResourceType[] resourceTypes, GetPromotGameFunc2 getGameFunc)
        {
            bool isReady = false;
            if (list.Count > 0)
            {
                isReady = true;
            }

            if (!isReady)//有可能已經裝到一半自動停下，在下一個progress再接回來相同Resource
            {
                isReady = getGameFunc(ref target, resourceTypes) != null;
            }

            return isReady;
        }

        /// <summary>
        /// A shared scratch list reused on every random pick, so nothing is allocated per call.
        /// </summary>
        static List<PromotResponseBodyGameInfoAndResource> temp_Cache_randomGamesList = new List<PromotResponseBodyGameInfoAndResource>();//interal
        /// <summary>
        /// Refreshes the ready list first. With requireReady, the pick comes only from ready games,
        /// and null when none is ready; without it, ready games are preferred and the full list is
        /// used when none is ready.
        /// </summary>
        static PromotResponseBodyGameInfoAndResource GetPromotInfo(bool requireReady, PromotResponseBodyGameInfoAndResource cullItem, int limitPreLoadCount, List<PromotResponseBodyGameInfoAndResource> allGames, ref List<PromotResponseBodyGameInfoAndResource> readyGames, params PromotResourceType[] resource_type)
        {
            CheckResourceReady(ref readyGames, allGames, limitPreLoadCount, resource_type);

            if (requireReady || readyGames.Count > 0)//interal
            {
                return GetRandomGameInfo(readyGames, cullItem);
            }
            else
            {
                return GetRandomGameInfo(allGames, cullItem);
            }
        }

        /// <summary>
        /// A single game is returned even when it is the culled item. With two or more, the first
        /// game matching the culled id is removed and one of the rest is picked: for [A, B, C] with
        /// B culled, an int in 0..199 modulo 2 picks A or C.
        /// </summary>
        static PromotResponseBodyGameInfoAndResource GetRandomGameInfo(List<PromotResponseBodyGameInfoAndResource> games, PromotResponseBodyGameInfoAndResource cullItem)
        {
            if (games == null || games.Count < 1)
            {
                return null;
            }
            if (games.Count == 1)
            {
                return games[0];
            }

            temp_Cache_randomGamesList.Clear();
            temp_Cache_randomGamesList.AddRange(games);
            if (cullItem != null && !string.IsNullOrEmpty(cullItem.game_id))
            {
                for (int i = 0; i < temp_Cache_randomGamesList.Count; i++)
                {
                    if (temp_Cache_randomGamesList[i].game_id == cullItem.game_id)
                    {
                        temp_Cache_randomGamesList.RemoveAt(i);
                        break;
                    }
                }
            }

            return temp_Cache_randomGamesList[Mathf.Abs(UnityEngine.Random.Range(0, temp_Cache_randomGamesList.Count * 100)) % temp_Cache_randomGamesList.Count];
        }

        /// <summary>
        /// The ready list is rebuilt only when its size differs from the source, which stays the
        /// case while any game is not ready, so each call re-checks and re-starts loaders until
        /// every game is loaded. Example: with 6 games and a preload of 5, games 0 to 4 get loaders
        /// and game 5 is only checked.
        /// </summary>
        private static void CheckResourceReady(ref List<PromotResponseBodyGameInfoAndResource> readyGames, List<PromotResponseBodyGameInfoAndResource> allGames, int limitPreLoadCount, params PromotResourceType[] resource_type)
        {
            if (readyGames.Count != allGames.Count) //遺漏　可能會在有Load時　遺漏新加入的物件　實際在幾秒後才會拿完　初始化　全部重新加入
            {
                readyGames.Clear();//force refresh
                //check
                //filter array
                for (int i = 0; i < allGames.Count; i++)
                {
                    //在真正做積成中（ResourceInfoIsLoading）時才強制做loader巡練　會有八秒　delay，故除了Read 外，其他都不需force
                    if (IsResourceReady((limitPreLoadCount <= 0 || i < limitPreLoadCount), allGames[i], resource_type))
                    {
                        readyGames.Add(allGames[i]);
                    }

                }
            }
        }

        /// <summary>
        /// Does not stop at the first missing type, so loaders for every type of the game are
        /// looked up and started. An empty type list counts as ready.
        /// </summary>
        private static bool IsResourceReady(bool forceLoad, PromotResponseBodyGameInfoAndResource infoAndResource, params PromotResourceType[] resource_type)
        {
            bool isReady = true;
            for (int i = 0; i < resource_type.Length; i++)
            {
                PromotResponseBodyResourceInfo targetInfo = infoAndResource.GetResource(resource_type[i], false);
                PromotResourceInfoLoader targetResourceLoader = Instance().GetResourceLoader(forceLoad, targetInfo);
                if (targetInfo == null || targetResourceLoader == null || targetResourceLoader.state != PromotResourceInfoLoaderState.Success)
                {
                    isReady = false;
                }
            }
            return isReady;
        }

        //infos request lazy
        public GetGameInfoRequest GetPromotGameInfos(GameObject item, Action<List<PromotResponseBodyGameInfoAndResource>> callback)
        {
            return CreateInvokRequestList(item, ref cacheGetPromotGameInfosCallbacks, InvokePromotGameInfosCallback, callback, 0);
        }

        /// <summary>
        /// Does nothing while the promoted list is empty, so requests wait for the next list, page
        /// or replacement reply.
        /// </summary>
        private void InvokePromotGameInfosCallback()
        {
            if (promotGames.Count == 0)
            {
                return;
            }
            InvokRequestList(ref cacheGetPromotGameInfosCallbacks, InvokePromotGameInfosCallback);
        }

        /// <summary>
        /// Hands over a copy of the whole promoted list, then clears the callback so it fires once;
        /// whether the request is removed depends on its isDone.
        /// </summary>
        private bool InvokePromotGameInfosCallback(GetGameInfoRequest request)
        {
            if (promotGames.Count == 0)
            {
                return request.isDone;
            }

            if (request.callback != null)
            {
                try
                {
                    request.state = PromotResourceInfoLoaderState.Success;
                    request.callback(promotGames.GetRange(0, promotGames.Count));
                    request.callback = null;
                }
                catch (Exception e)
                {
                    PromotDebug.LogError("Invoke PromotGameInfosCallback Error:" + e.Message, this.gameObject);
                }
            }
            return request.isDone;
        }

        /// <summary>
        /// Registers the request, then asks for the next page only when more data is needed for
        /// this index and no server action is running.
        /// </summary>
        public GetGameInfoRequest GetUnPromotGameInfos(GameObject item, Action<List<PromotResponseBodyGameInfoAndResource>> callback, int startIndex)
        {
            GetGameInfoRequest newRequest = CreateInvokRequestList(item, ref cacheGetUnPromotGameInfosCallbacks, InvokeUnPromotGameInfosCallback, callback, startIndex);

            if (!inActioning() && NeedLoadMore(unPromotGames.Count, newRequest.targetIndex, unPromotGamesPageElementCount))
            {
                RequestUnPromotListFromServer();
            }

            return newRequest;
        }

        /// <summary>
        /// Waits while nothing has arrived and the list has not ended.
        /// </summary>
        private void InvokeUnPromotGameInfosCallback()
        {
            if (unPromotGames.Count == 0 && !HasReachUnPromotListEnd())
            {
                return;
            }
            InvokRequestList(ref cacheGetUnPromotGameInfosCallbacks, InvokeUnPromotGameInfosCallback);
        }

        /// <summary>
        /// Serves one page-sized slice starting at the request's index, once enough games exist or
        /// the list has ended. Example: page size 10, 25 games, list ended, index 20: the count
        /// clamps to 5, games 20 to 24 are delivered, and because 25 is reached, null follows.
        /// </summary>
        private bool InvokeUnPromotGameInfosCallback(GetGameInfoRequest request)
        {
            int startIndex = request.targetIndex;
            int count = unPromotGamesPageElementCount;
            if (startIndex < 0 || count <= 0)
            {
                return request.isDone;
            }

            if (NeedLoadMore(unPromotGames.Count, startIndex, count))
            {
                return request.isDone;
            }

            if (request.callback != null)
            {
                // The start and the slice length are clamped so GetRange never reaches past the
                // list end. A request at or past the end of a finished list gets an empty slice,
                // then the null.
                startIndex = Mathf.Min(startIndex, unPromotGames.Count);
                count = Mathf.Clamp(count, 1, unPromotGames.Count - startIndex);
                List<PromotResponseBodyGameInfoAndResource> games = unPromotGames.GetRange(startIndex, count);
                try
                {
                    request.state = PromotResourceInfoLoaderState.Success;
                    request.callback(games);

                    if (startIndex + count >= unPromotGames.Count && HasReachUnPromotListEnd())
                    {
                        request.callback(null);//notice last one
                    }

                    request.callback = null;
                }
                catch (Exception e)
                {
                    PromotDebug.LogError("Invoke UnPromotGameInfosCallBack Error:" + e.Message, this.gameObject);
                }
            }
            return request.isDone;
        }

        /// <summary>
        /// More data is needed when the list is shorter than index plus count and has not ended: 15
        /// games, index 10 and count 10 need more, since 15 &lt; 20.
        /// </summary>
        private bool NeedLoadMore(int currentCount, int targetIndex, int targetCount)
        {
            bool hasReachEnd = HasReachUnPromotListEnd();
            bool notEnoughCount = currentCount < (targetIndex + targetCount);
            return notEnoughCount && !hasReachEnd;
        }

        /// <summary>
        /// The request is added before the check runs, so data that is already present is delivered
        /// synchronously.
        /// </summary>
        private static GetGameInfoRequest CreateInvokRequestList(GameObject item, ref List<GetGameInfoRequest> requestcallbackList, Action checkInvokeAction, Action<List<PromotResponseBodyGameInfoAndResource>> callback, int targetIndex)
        {
            GetGameInfoRequest newRequest = new GetGameInfoRequest();
            newRequest.item = item;
            newRequest.callback = callback;
            newRequest.targetIndex = targetIndex;
            newRequest.state = PromotResourceInfoLoaderState.InRequesting;
            requestcallbackList.Add(newRequest);
            checkInvokeAction();
            return newRequest;
        }

        /// <summary>
        /// Requests whose owning object was destroyed are dropped without their callback running,
        /// and the short-circuit skips the invoke method for them.
        /// </summary>
        private static void InvokRequestList(ref List<GetGameInfoRequest> requestcallbackList, GetGameInfoRequest.InvokRequestMethod method)
        {
            for (int i = 0; i < requestcallbackList.Count; i++)
            {
                GetGameInfoRequest request = requestcallbackList[i];
                if (request.item == null || method(request))
                {
                    requestcallbackList.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// The last options used to load the banner; ShowBannerAd() and UnLockBanner reuse them,
        /// and because they are static, all callers share them.
        /// </summary>
        public static PromotBannerShowOptions preBannerShowOptions = new PromotBannerShowOptions();
        /// <summary>
        /// Only Position and Size decide whether the banner must be reloaded.
        /// </summary>
        private static bool CompareShowOptions(PromotBannerShowOptions option1, PromotBannerShowOptions option2)
        {
            bool isSame = true;
            if (option1.Position != option2.Position || option1.Size != option2.Size)
            {
                isSame = false;
            }
            return isSame;
        }

        /// <summary>
        /// The values are written into the stored object, so the caller's options object itself is
        /// not kept.
        /// </summary>
        private static void CopyShowOptions(ref PromotBannerShowOptions oldOption, PromotBannerShowOptions value)
        {
            oldOption.Position = value.Position;
            oldOption.Size = value.Size;
        }

        /// <summary>
        /// Records that the banner is wanted; a lock hides the banner without clearing it, which
        /// lets UnLockBanner show it again.
        /// </summary>
        private static bool isBannerWantShowNow = false;

        public static string GetOptionsInfo(PromotBannerShowOptions options)
        {
            return string.Format("{0},{1}", options.Position, options.Size);
        }

        public void LoadBanner(PromotBannerShowOptions options)
        {
            LoadBanner(options, false);
        }

        /// <summary>
        /// With hide set, the banner is created and laid out, then hidden with its wanted flag
        /// cleared.
        /// </summary>
        public void LoadBanner(PromotBannerShowOptions options, bool hide)
        {
            ShowBannerAd(options);
            if (hide)
            {
                HideBannerAd();
            }
        }

        public void ShowBannerAd()
        {
            ShowBannerAd(preBannerShowOptions);
        }

        /// <summary>
        /// Reloads the banner when there is no item, no ready banner game or changed options;
        /// otherwise it redisplays and re-lays out the existing item. A lock or a disabled flag
        /// then hides it, but the banner stays wanted.
        /// </summary>
        public void ShowBannerAd(PromotBannerShowOptions options)
        {
            isBannerWantShowNow = true;
            if (options == null)
            {
                options = preBannerShowOptions;
            }

            if (currentPromotBannerItem == null || !bannerLoaded || !CompareShowOptions(preBannerShowOptions, options))
            {
                CopyShowOptions(ref preBannerShowOptions, options);
                PromotBanner.Load(ref currentPromotBannerItem, options.Size, options.Position);
            }
            else
            {
                PromotItem.Display<PromotBanner>(ref currentPromotBannerItem);
                currentPromotBannerItem.SetToTargetLayout(options.Size, options.Position);
            }

            if (CheckIsLockBanner() || !enablePromot)
            {
                PromotItem.Hide<PromotBanner>(currentPromotBannerItem);
            }
        }

        /// <summary>
        /// Clears the wanted flag so unlocking does not bring the banner back; the item itself is
        /// kept.
        /// </summary>
        public void HideBannerAd()
        {
            isBannerWantShowNow = false;
            PromotItem.Hide<PromotBanner>(currentPromotBannerItem);
        }

        /// <summary>
        /// Destroys the item and clears the reference, so the next ShowBannerAd loads a fresh one.
        /// </summary>
        public void DestroyBannerAd()
        {
            isBannerWantShowNow = false;
            if (currentPromotBannerItem != null)
            {
                Destroy(currentPromotBannerItem.gameObject);
                currentPromotBannerItem = null;
            }
        }

        /// <summary>
        /// Does nothing when no manager exists, so locking never spawns one; the banner is hidden
        /// the first time each object locks it.
        /// </summary>
        public static void LockBanner(GameObject item)
        {
            if (_instance == null)
            {
                return;
            }

            if (!Instance().lockBannerItems.Contains(item))
            {
                PromotItem.Hide<PromotBanner>(Instance().currentPromotBannerItem);
                Instance().lockBannerItems.Add(item);
            }
        }

        /// <summary>
        /// When the last lock is released and the banner is still wanted, it is shown again with
        /// the stored options.
        /// </summary>
        public static void UnLockBanner(GameObject item)
        {
            if (_instance == null)
            {
                return;
            }

            if (Instance().lockBannerItems.Contains(item))
            {
                Instance().lockBannerItems.Remove(item);
                if (isBannerWantShowNow && Instance().lockBannerItems.Count == 0)
                {
                    Instance().ShowBannerAd();
                }
            }
        }

        /// <summary>
        /// The readiness check already requires enablePromot; the item is displayed only when an
        /// interstitial game is ready.
        /// </summary>
        public void ShowInterstitialAds()
        {
            bool ready = IsPromotInterstitialReady();
            PromotDebug.Log("enablePromot" + enablePromot + " --> IsPromotInterstitialReady:" + ready);
            if (ready && enablePromot)
            {
                PromotItem.Display<PromotInterstital>(ref currentPromotInterstital);
            }
        }

        public void ShowFullScreenInterstitialAds()
        {
            bool ready = IsPromotFullScreenInterstitialReady();
            PromotDebug.Log("enablePromot" + enablePromot + " --> IsPromotFullScreenInterstitialReady:" + ready);

            if (ready && enablePromot)
            {
                PromotItem.Display<PromotFullScreenInterstital>(ref currentPromotFullScreenInterstital);
            }
        }

        /// <summary>
        /// Opens the store page at the game URL from the current flag and returns the platform's
        /// result.
        /// </summary>
        public bool OpenGameMarketPage()
        {
            return PromotPlatForm.OpenMarketPage(promotFlag.game_url);
        }

        /// <summary>
        /// For a publisher, this opens the account URL and returns the platform's result; otherwise
        /// it creates or reuses the more-games item and always returns true.
        /// </summary>
        public bool OpenPromotMoreGames(bool isPublisher)
        {
            bool result = true;
            if (isPublisher)
            {
                result = PromotPlatForm.OpenMarketPage(promotFlag.account_url);
            }
            else
            {
                PromotItem.CheckAndCreate<PromotMoregames>(ref currentPromotMoregames);
            }
            PromotDebug.Log("Open Promot MoreGames : isPublisher" + isPublisher + " -> result :" + result);
            return result;
        }
    }
}
