/*
 * Defines the JSON bodies exchanged with the promotion service, the store-link handling for
 * Android and iOS, and a per-resource loader that checks downloaded images and turns them into
 * sprites. Requests are plain objects whose enums and numbers are written as integer strings and
 * serialised through JsonCustom.ToJson. Responses are read back through JsonCustom.ToObject, and
 * they offer CheckAndFixNullError to replace null lists and decode game names. PromotPlatForm maps
 * a stored store URL to its id and rebuilds it as a store-app or browser link, using a lazily
 * filled table of per-platform URL pieces. A PromotResourceInfoLoader holds one resource's bytes;
 * SetData must accept them with a matching MD5 before GetSprite or GetFilePath return anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.IO;

namespace PromotSystem
{
    //===============================================================================
    public class JsonCustom
    {
        //序列化
        public static string ToJson(object obj)
        {
            // JsonUtility serialises the object's public fields, with no custom handling added
            // here.
            return JsonUtility.ToJson(obj);
        }

        /// <summary>
        /// Turns each enum value into its integer as a string, in input order and keeping
        /// duplicates. For example, values 1 and 2 give ["1", "2"], and no arguments give an empty
        /// list. The request bodies send resource types in this form.
        /// </summary>
        public static List<string> EnumIntToString(params PromotResourceType[] array)
        {
            List<string> resource_type = new List<string>();

            resource_type.Clear();
            for (int i = 0; i < array.Length; i++)
            {
                resource_type.Add(((int)array[i]).ToString());
            }

            return resource_type;
        }

        //反序列化
        public static T ToObject<T>(string json)
        {
            // Overload that discards the success flag, so a parse failure shows only as default(T)
            // and a logged error.
            bool successFlag = false;
            return ToObject<T>(json, ref successFlag);
        }
        /// <summary>
        /// Sets successFlag to true first and back to false only when JsonUtility throws. In that
        /// case the input JSON is logged and default(T) is returned, so the flag, not the result,
        /// tells a failed parse from real data.
        /// </summary>
        public static T ToObject<T>(string json, ref bool successFlag)
        {
            successFlag = true;
            T returnValue = default(T);
            try
            {
                RegisterCustomImporter();
                returnValue = JsonUtility.FromJson<T>(json);
            }
            catch (Exception e)
            {
                PromotDebug.LogError("JsonTo " + typeof(T) + " Error:" + json + " -> Exception:" + e.Message);
                successFlag = false;
            }
            return returnValue;
        }
        static bool needRegisterCustomImporter = true;
        static void RegisterCustomImporter()
        {
            if (needRegisterCustomImporter)
            {
                needRegisterCustomImporter = false;
            }
        }
        /// <summary>
        /// Reads a number that may arrive quoted: quotes are stripped, the text is parsed as int,
        /// and only exactly 1 maps to true. For example, "\"1\"" gives true, "2" gives false, and
        /// "true" fails to parse, is logged and gives false.
        /// </summary>
        static bool ImporterFunc_Bool(string input)
        {
            int output = 0;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\"", "");
                try
                {
                    output = int.Parse(input);
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(string.Format("String ({0}) To Bool, Except:{1}", input, e.Message));
                }
            }
            return ImporterFunc_Bool(output);
        }

        static bool ImporterFunc_Bool(int input)
        {
            return input == 1;
        }

        /// <summary>
        /// Same quote-stripping parse as the bool reader, but to double. Empty input gives 0, and
        /// so does a parse error, after it is logged.
        /// </summary>
        static double ImporterFunc_Float(string input)
        {
            double output = 0;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\"", "");
                try
                {
                    output = double.Parse(input);
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(string.Format("String ({0}) To double, Except:{1}", input, e.Message));
                }
            }
            return output;
        }

        /// <summary>
        /// Parses a quoted or bare integer, falling back to 0 on empty or bad text, then checks it
        /// through the int overload below, which can throw.
        /// </summary>
        static PromotResourceType ImporterFunc_PromotResourceType(string input)
        {
            int output = 0;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\"", "");
                try
                {
                    output = int.Parse(input);
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(string.Format("String ({0}) To PromotResourceType, Except:{1}", input, e.Message));
                }
            }
            return ImporterFunc_PromotResourceType(output);
        }

        /// <summary>
        /// For a value with no named member, Enum.ToString yields just its digits, so equal strings
        /// mean the number is not a PromotResourceType member; an exception is thrown rather than
        /// returning it.
        /// </summary>
        static PromotResourceType ImporterFunc_PromotResourceType(int input)
        {
            PromotResourceType output = (PromotResourceType)input;
            if (output.ToString() == input.ToString())
            {
                throw new Exception("Error value " + input + " for PromotResourceType type");
            }
            return output;
        }
    }


    //===============================================================================
    public class PromotPlatForm
    {
        /// <summary>
        /// Rewrites the URL for the configured platform and opens it. Unrecognised URLs are opened
        /// unchanged, so this returns false only for a null or empty input.
        /// </summary>
        public static bool OpenMarketPage(string url)
        {
            url = OpenMarketPage(url, GetTargetPromotPlatform());
            return !string.IsNullOrEmpty(url);
        }
        /// <summary>
        /// Returns the URL actually handed to Application.OpenURL, or the empty input when nothing
        /// was opened.
        /// </summary>
        public static string OpenMarketPage(string url, PromotPlatformType platformType)
        {
            url = CheckTargetUrl(url, platformType);
            if (!string.IsNullOrEmpty(url))
            {
                PromotDebug.Log(url);
                Application.OpenURL(url);
            }
            return url;
        }
        /// <summary>
        /// Returns the text after the recognised header, the whole input when no header matches, or
        /// "" when the platform has no key entry or the input is empty.
        /// </summary>
        public static string GetTargetId(string appOrPublisherUrl, PromotPlatformType platformType)
        {
            PromotUrlKeys urlKeys = PromotUrlKeys.GetPromotUrlKeys(platformType);
            if (urlKeys != null)
            {
                return urlKeys.GetTargetId(appOrPublisherUrl);
            }
            return "";
        }
        static string CheckTargetUrl(string appOrPublisherUrl, PromotPlatformType platformType)
        {
            // Application.isEditor makes editor runs always build the https browser link instead
            // of the store-scheme link.
            return CheckTargetUrl(appOrPublisherUrl, platformType, Application.isEditor);
        }
        static string CheckTargetUrl(string appOrPublisherUrl, PromotPlatformType platformType, bool requireBrowerUrl)
        {
            PromotUrlKeys urlKeys = PromotUrlKeys.GetPromotUrlKeys(platformType);
            if (urlKeys != null)
            {
                return urlKeys.CheckTargetUrl(appOrPublisherUrl, requireBrowerUrl);
            }
            // Without keys for the platform, the URL is passed through unchanged.
            return appOrPublisherUrl;
        }

        /// <summary>
        /// Holds one store's URL pieces: the header text that comes before an app id, a publisher
        /// id or a publisher name, plus the link prefixes for the store app and for a browser.
        /// Instances live in a shared static list that is filled on the first lookup.
        /// </summary>
        private class PromotUrlKeys
        {
            /// <summary>
            /// Shared by all lookups; filled once by CheckPlatformUrlKeys and never cleared.
            /// </summary>
            static List<PromotUrlKeys> urlKeys = new List<PromotUrlKeys>();
            PromotPlatformType platformType;
            public string appUrlIdHeader;
            public string publisherUrlIdHeader;
            public string publisherBrowerUrlNameHeader;
            public string publisherAppStoreUrlNameHeader;
            public string appStoreUrlStart;
            public string browerUrlStart;

            public override string ToString()
            {
                return string.Format("[{0}, {1}, {2}, {3}, {4}]", 
                                     platformType,
                                     appUrlIdHeader,
                                     publisherUrlIdHeader,
                                     publisherAppStoreUrlNameHeader,
                                     appStoreUrlStart,
                                     browerUrlStart);
            }

            public PromotUrlKeys(PromotPlatformType platformType, string appUrlIdHeader, string publisherUrlIdHeader, 
                string publisherAppStoreUrlNameHeader, string publisherBrowerUrlNameHeader, 
                string appStoreUrlStart, string browerUrlStart)
            {
                this.platformType = platformType;
                this.appUrlIdHeader = appUrlIdHeader;
                this.publisherUrlIdHeader = publisherUrlIdHeader;
                this.publisherAppStoreUrlNameHeader = publisherAppStoreUrlNameHeader;
                this.publisherBrowerUrlNameHeader = publisherBrowerUrlNameHeader;
                this.appStoreUrlStart = appStoreUrlStart;
                this.browerUrlStart = browerUrlStart;
            }
            /// <summary>
            /// Id-only form of the lookup below; the flags are dropped and unrecognised input comes
            /// back whole.
            /// </summary>
            public string GetTargetId(string appOrPublisherUrl)
            {
                bool isApp = false;
                bool isPublisherName = false;
                bool isPublisherId = false;
                string resultId = "";
                GetTargetId(appOrPublisherUrl, ref isApp, ref isPublisherName, ref isPublisherId, ref resultId);
                return resultId;
            }
            public bool GetTargetId(string appOrPublisherUrl, ref bool isApp, ref bool isPublisherName, ref bool isPublisherId, ref string resultId)
            {
                bool success = true;
                resultId = "";
                int index = 1;
                isPublisherName = false;
                isPublisherId = false;
                isApp = false;

                // Empty input fails at once with resultId "" and all flags false, so callers get
                // "" or the input back.
                if (string.IsNullOrEmpty(appOrPublisherUrl))
                {
                    success = false;
                    PromotDebug.LogError("Empty appOrPublisherUrl");
                    return success;
                }
                //大小写兼容
                //isApp
                if (string.IsNullOrEmpty(resultId))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isApp, appUrlIdHeader);
                }

                if (string.IsNullOrEmpty(resultId))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isPublisherName, publisherBrowerUrlNameHeader);
                }

                // The browser-name check above needs no such guard, because ContainHeaderAndTrim
                // returns at once for an empty header. On iOS both name headers are empty, so
                // publisher links there can match only the id header.
                if (string.IsNullOrEmpty(resultId) && !string.IsNullOrEmpty(publisherAppStoreUrlNameHeader))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isPublisherName, publisherAppStoreUrlNameHeader);
                }
                if (string.IsNullOrEmpty(resultId))
                {
                    ContainHeaderAndTrim(appOrPublisherUrl, ref resultId, ref index, ref isPublisherId, publisherUrlIdHeader);
                }
                //publisher type
                if (string.IsNullOrEmpty(resultId))
                {
                    // No header matched, so the whole input becomes the id and the call reports
                    // failure. A bare package name such as "com.a.b" thus comes back as is from
                    // GetTargetId, while CheckTargetUrl leaves the URL untouched. PrintMessage
                    // logs this even with debug output off.
                    success = false;
                    PromotDebug.PrintMessage("Unknow Type Url:  " + appOrPublisherUrl + " --> with : " + this.ToString());
                    resultId = appOrPublisherUrl;
                }
                return success;
            }
            public string CheckTargetUrl(string appOrPublisherUrl)
            {
                // The browser form is chosen automatically when running in the editor.
                return CheckTargetUrl(appOrPublisherUrl, Application.isEditor);
            }
            /// <summary>
            /// Rebuilds the link from the extracted id instead of reusing the input, so browser and
            /// store forms of a stored URL both map to the wanted form.
            /// </summary>
            public string CheckTargetUrl(string appOrPublisherUrl, bool requireBrowerUrl)
            {
                bool isApp = false;
                bool isPublisherName = false;
                bool isPublisherId = false;
                string resultId = "";
                bool success = GetTargetId(appOrPublisherUrl, ref isApp, ref isPublisherName, ref isPublisherId, ref resultId);
                if (success)
                {
                    //减少两个switch，直接计算,web平台优先使用网址预览
                    string resultUrlStart = (requireBrowerUrl || (isPublisherId && platformType == PromotPlatformType.Android)) ? browerUrlStart : appStoreUrlStart;
                    string resultUrlHeader = "";
                    if (isApp)
                    {
                        resultUrlHeader = appUrlIdHeader;
                    }
                    else if (isPublisherId)
                    {
                        resultUrlHeader = publisherUrlIdHeader;
                    }
                    else
                    {
                        // Reached only for publisher-name matches; the header is picked to fit the
                        // chosen prefix, browser page or store search.
                        resultUrlHeader = requireBrowerUrl ? publisherBrowerUrlNameHeader : publisherAppStoreUrlNameHeader;
                    }
                    return resultUrlStart + resultUrlHeader + resultId;
                }
                // Empty or unrecognised input is returned unchanged.
                return appOrPublisherUrl;
            }

            #region static 
            /// <summary>
            /// Fills the table only when it is empty, so later calls cost just the count check.
            /// Constructor arguments run: app id header, publisher id header, store name header,
            /// browser name header, store prefix, browser prefix.
            /// </summary>
            private static void CheckPlatformUrlKeys()
            {
                if (urlKeys.Count == 0)
                {
                    //安卓 拼接url
                    urlKeys.Add(
                        new PromotUrlKeys(PromotPlatformType.Android,
                            "details?id=", "dev?id=", "search?q=pub:", "developer?id=", "market://", "https://play.google.com/store/apps/")
                        );
                    //iOS拼接
                    urlKeys.Add(
                        new PromotUrlKeys(PromotPlatformType.IOS,
                            "app/id", "developer/id", "", "", "itms://itunes.apple.com/", "https://itunes.apple.com/")
                        ); // itms://itunes.apple.com/app/idapp_url_end // https://itunes.apple.com/app/idapp_url_end
                }
            }
            /// <summary>
            /// Linear search by platform. A platform without an entry logs a message and gets null,
            /// which the callers here turn into "" or an unchanged URL.
            /// </summary>
            public static PromotUrlKeys GetPromotUrlKeys(PromotPlatformType platformType)
            {
                CheckPlatformUrlKeys();
                for (int i = 0; i < urlKeys.Count; i++)
                {
                    if (urlKeys[i].platformType == platformType)
                    {
                        return urlKeys[i];
                    }
                }
                PromotDebug.PrintMessage("Didn't find " + platformType.ToString() + " url keys configure");
                return null;
            }
            /// <summary>
            /// Upper-cases both strings, so headers match regardless of case, and takes the last
            /// occurrence. The flag is set whenever the header is found, even if nothing follows
            /// it. For example, ".../DETAILS?ID=com.a" with "details?id=" gives "com.a".
            /// </summary>
            private static bool ContainHeaderAndTrim(string url, ref string resultId, ref int index, ref bool flag, string idHeader)
            {
                flag = false;
                if (string.IsNullOrEmpty(idHeader))
                {
                    return flag;
                }
                index = url.ToUpper().LastIndexOf(idHeader.ToUpper());
                if (index != -1)
                {
                    flag = true;
                    resultId = url.Substring(index + idHeader.Length);
                }
                return flag;
            }
            #endregion
        }

        /// <summary>
        /// 判断是否已下载
        /// 限制android平台
        /// </summary>
        /// <param name="gameInfo">Game info.</param>
        public static bool IsInstalled(PromotResponseBodyGameInfo gameInfo)
        {
            // Stays false unless the configured platform is Android. The package name comes from
            // the game's URL through GetTargetId, so an unrecognised URL is tried as a package
            // name as it is. Any exception from the Java calls is caught and leaves false; it is
            // logged only outside the editor.
            bool isInstalled = false;

            if (GetTargetPromotPlatform() == PromotPlatformType.Android)
            {
                string targetUrl = GetTargetId(gameInfo.url, PromotPlatformType.Android);
                if (!string.IsNullOrEmpty(targetUrl))
                {
                    try
                    {
                        // Asks Android's PackageManager for the package's launch intent: a
                        // non-null intent means an app with that package name is installed with a
                        // launcher entry. Each using block disposes its Java reference.
                        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                        using (AndroidJavaObject ca = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                        using (AndroidJavaObject pm = ca.Call<AndroidJavaObject>("getPackageManager"))
                        using (AndroidJavaObject intent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage", targetUrl))
                        {
                            isInstalled = intent != null;
                        }
                    }
                    catch (Exception e)
                    {
                        if (!Application.isEditor)
                        {
                            PromotDebug.Log(e.Message ?? "");
                        }
                    }
                    if (isInstalled)
                    {
                        PromotDebug.PrintMessage(targetUrl + " has Installed");
                    }
                }
                else
                {
                    PromotDebug.LogError("Empty Bundle");
                }
            }

            return isInstalled;
        }
        public static PromotPlatformType GetTargetPromotPlatform(){
			// Platform-dependent choices in this class, such as OpenMarketPage(url) and
			// IsInstalled, use this value from the manager singleton.
			return PromotSystemManagers.Instance().platform;
		}
    }
    #region RequestBody
    /// 请求

    /// <summary>
    /// 请求例子
    /// </summary>
    public class PromotRequestBodyExample
    {
        public string id1;          //httpHeader 验证信息
        public string id2;

        /// <summary>
        /// Both fields are sent as strings; the platform is sent as its enum integer.
        /// </summary>
        public PromotRequestBodyExample(string _bundle, PromotPlatformType _platform)
        {
            id1 = _bundle;
            id2 = ((int)_platform).ToString();
        }
    }

    /// <summary>
    /// 请求参数 对应 IOS/Android
    /// </summary>
    public class PromotRequestBodyGameKey
    {
        public string bundle;
        public string platform;     //0：Andriod；1：iOS

        public PromotRequestBodyGameKey(string _bundle, PromotPlatformType _platform)
        {
            bundle = _bundle;
            platform = ((int)_platform).ToString();
        }
    }


    /// <summary>
    /// 转换 和Andriod/IOS 区别，为了Json解析
    /// </summary>
    public class PromotRequestBodyResourceType : PromotRequestBodyGameKey
    {
        //资源类型，1 图标；2 截图
        public List<string> resource_type = new List<string>();
        /// <summary>
        /// The base constructor fills bundle and platform first; the resource type list is then
        /// replaced by the types' integer strings, for example ["1", "2"].
        /// </summary>
        public PromotRequestBodyResourceType(string _bundle, PromotPlatformType _platform, params PromotResourceType[] _resource_type) : base(_bundle, _platform)
        {
            resource_type = JsonCustom.EnumIntToString(_resource_type);
        }
        /// <summary>
        /// Refills an existing list in place with the same integer-string form as EnumIntToString,
        /// so objects already holding that list see the change. The list must not be null.
        /// </summary>
        public static void SetResourceTypesJson(ref List<string> resource_type, params PromotResourceType[] _resource_type)
        {
            resource_type.Clear();
            for (int i = 0; i < _resource_type.Length; i++)
            {
                resource_type.Add(((int)_resource_type[i]).ToString());
            }
        }
    }

    /// <summary>
    /// 转换 和Andriod/IOS 区别，为了Json解析
    /// </summary>
    public class PromotRequestBodyResourceTypeAndPage : PromotRequestBodyResourceType
    {
        public string page;
        /// <summary>
        /// The page number is sent as a string like the other fields; for example, 3 becomes "3".
        /// </summary>
        public PromotRequestBodyResourceTypeAndPage(string _bundle, PromotPlatformType _platform, 
            int _page, params PromotResourceType[] _resource_type):base(_bundle, _platform, _resource_type)
        {
            page = _page.ToString();
        }
    }

    /// <summary>
    /// Marked serialisable so that JsonUtility writes it when it is nested in
    /// PromotRequestBodyGameResourceList.game_ids.
    /// </summary>
    [Serializable]
    public class PromotRequestBodyGameResource
    {
        public string game_id;
        public List<string> resource_type = new List<string>();

        public PromotRequestBodyGameResource(string game_id, params PromotResourceType[] _resource_type)
            :this(game_id, JsonCustom.EnumIntToString(_resource_type))
        { }

        /// <summary>
        /// Keeps the caller's list object rather than a copy, so later edits to that list change
        /// this body.
        /// </summary>
        public PromotRequestBodyGameResource(string game_id, List<string> _resource_type)
        {
            this.game_id = game_id;
            resource_type = _resource_type;
        }
    }

    public class PromotRequestBodyGameResourceList
    {
        public List<PromotRequestBodyGameResource> game_ids = new List<PromotRequestBodyGameResource>();

        /// <summary>
        /// Adds the given bodies in argument order; with no arguments, game_ids is sent as an empty
        /// array.
        /// </summary>
        public PromotRequestBodyGameResourceList(params PromotRequestBodyGameResource[] _game_ids)
        {
            game_ids.Clear();
            game_ids.AddRange(_game_ids);
        }
    }
    #endregion//RequestBody

    /// <summary>
    /// Promot event body.
    /// </summary>
    [Serializable]
    public class PromotEventBodyPromotIDs
    {
        public string game_id;
        public List<string> resource_ids = new List<string>();
        public PromotEventBodyPromotIDs(PromotDetailFillItem item)
        {
            this.game_id = item.gameInfo.game_id;
            // A copy: the item refills its own list when it shows another game.
            this.resource_ids = new List<string>(item.resource_ids);
        }
    }

    [Serializable]
	public class PromotEventBodyDeviceAndPromotIds
	{
		public string device_id;
		public List<PromotEventBodyPromotIDs> info = new List<PromotEventBodyPromotIDs>();
		/// <summary>
		/// The ids are appended in order to an empty list, so only these entries are sent with the
		/// device id.
		/// </summary>
		public PromotEventBodyDeviceAndPromotIds(string _device_id, params PromotEventBodyPromotIDs[] ids)
        {
			device_id = _device_id;
            info.AddRange(ids);
		}
	}

	[Serializable]
    public class PromotEventBodyClientDevice : PromotRequestBodyGameKey
	{
		public string device_id;
        /// <summary>
        /// Adds the device id to the bundle and platform key, so the JSON carries all three fields.
        /// </summary>
        public PromotEventBodyClientDevice(string _device_id, string _bundle, PromotPlatformType _platform) : base(_bundle, _platform)
		{
			device_id = _device_id;
		}
	}
    #region ResponseBody
    /// 响应
    
    /// <summary>
    /// 推广系统响应基类，
    /// </summary>
    [Serializable]
    public class PromotResponseBodyMessage
    {
        public string code; //返回参数，0表示成功
        public string msg;  //返回参数，对应code的错误详细

        /// <summary>
        /// Both methods print "{code,msg}"; for example, code "0" with no message gives "{0,}".
        /// </summary>
        public override string ToString(){
			return ResponeState ();
		}
        public string ResponeState(){
            return "{" + code + "," + msg + "}";
        }

        /// <summary>
        /// Does nothing in the base class. Response types with game lists override it to replace
        /// null lists and normalise each game, so it can be called on any response.
        /// </summary>
        public virtual void CheckAndFixNullError()
        {
        }
    }

    /// <summary>
    /// 是否开关推广数据
    /// </summary>
    
    [Serializable]
    public class PromotResponseBodyPromotFlag : PromotResponseBodyMessage
    {
        /// <summary> 是否推广其他游戏 </summary>
        public bool enable_promote_other;

        /// <summary> iOS发布者账号主页 </summary>
        public string account_url;

        /// <summary> iOS发布者所有广告位链接 </summary>
        public string game_url;
    }
    [Serializable]
    public class PromotResponseBodyOnPromotGames : PromotResponseBodyMessage
    {
        /// <summary>
        /// Replaces null lists with empty ones and then normalises the games in both lists, so
        /// later code can iterate them without null checks.
        /// </summary>
        public override void CheckAndFixNullError()
        {
            if (inner_games == null)
            {
                inner_games = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(inner_games);
            if (ext_games == null)
            {
                ext_games = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(ext_games);
        }
        public List<PromotResponseBodyGameInfoAndResource> inner_games = new List<PromotResponseBodyGameInfoAndResource>();
        public List<PromotResponseBodyGameInfoAndResource> ext_games = new List<PromotResponseBodyGameInfoAndResource>();
    }

    // 未安装推广列表

    [Serializable]
    public class PromotResponseBodyUnPromotGames : PromotResponseBodyMessage
    {
        /// <summary>
        /// Same normalisation as above, applied to the single games list.
        /// </summary>
        public override void CheckAndFixNullError()
        {
            if (games == null)
            {
                games = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(games);
        }
        public List<PromotResponseBodyGameInfoAndResource> games = new List<PromotResponseBodyGameInfoAndResource>();
    }

    /// <summary>
    /// 加强推广
    /// </summary>
    [Serializable]
    public class PromotResponseBodyAdditionPromotGames : PromotResponseBodyMessage
    {
        /// <summary>
        /// Same normalisation as above, applied to the results list.
        /// </summary>
        public override void CheckAndFixNullError()
        {
            if (results == null)
            {
                results = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(results);
        }
        public List<PromotResponseBodyGameInfoAndResource> results = new List<PromotResponseBodyGameInfoAndResource>();
    }

    ///响应

    /// <summary>
    /// 游戏详情
    /// </summary>
    [Serializable]
    public class PromotResponseBodyGameInfo
    {
        /// <summary>
        /// 游戏名字
        /// </summary>
        public string name;
        /// <summary>
        /// 平台游戏Id
        /// </summary>
        public string game_id;
        /// <summary>
        /// 价格
        /// </summary>
        public string price;
        /// <summary>
        /// 游戏跳转url
        /// </summary>
        public string url;
        /// <summary>
        /// 是否插屏
        /// </summary>
        public bool interstitial;
        /// <summary>
        /// 安装数量
        /// </summary>
        public string install;
        /// <summary>
        /// 评分值（1-5）
        /// </summary>
        public double rating_value;
        /// <summary>
        /// 评分总数
        /// </summary>
        public string rating_count;

        /// <summary>
        /// A null or empty price counts as free; any other text, even "0", counts as paid.
        /// </summary>
        public bool IsFreeDownload() {
            return string.IsNullOrEmpty(price);
        }
        /// <summary>
        /// Gives one decimal in brackets; for example, 4.46 gives "(4.5)".
        /// </summary>
        public string GetRatingValueShowString()
        {
            return string.Format("({0:f1})", rating_value);
        }

        /// <summary>
        /// An empty count gives "" rather than "()".
        /// </summary>
        public string GetRatingCountShowString()
        {
            if (string.IsNullOrEmpty(rating_count))
            {
                return "";
            }
            return string.Format("({0})", rating_count);
        }

        /// <summary>
        /// Keeps only the lower bound of a range: "1,000 - 5,000" becomes "(1,000)", while "500+"
        /// stays "(500+)". Empty input gives "" without brackets.
        /// </summary>
        public string GetInstallCountShowString()
        {
            if (string.IsNullOrEmpty(install))
            {
                return "";
            }
            string str = install;
            if (str.Contains("-")) {
                str = str.Substring(0, str.IndexOf("-"));
                str = str.Trim();
            }
            return string.Format("({0})", str);
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", game_id, name, url, interstitial);
        }
    }

    /// <summary>
    /// 游戏详情
    /// </summary>
    [Serializable]
    public class PromotResponseBodyGameInfoAndResource : PromotResponseBodyGameInfo
    {
        /// <summary>
        /// 一对多的资源内容
        /// </summary>
        public List<PromotResponseBodyResourceInfo> resources = new List<PromotResponseBodyResourceInfo>();
        /// <summary>
        /// 获取推广资源
        /// </summary>
        public PromotResponseBodyResourceInfo GetResource(PromotResourceType resource_type, bool logTargetTypeError)
        {
            // Returns the first resource of the type in list order. A missing or empty list is
            // always reported, but a missing type only when logTargetTypeError is set; both return
            // null.
            if (resources == null || resources.Count == 0)
            {
                PromotDebug.PrintMessage(name + " Empty Resource List, Require " + resource_type.ToString());
                return null;
            }
            for (int i = 0; i < resources.Count; i++)
            {
                if (resources[i].resource_type == resource_type)
                {
                    return resources[i];
                }
            }
            if (logTargetTypeError)
            {
                PromotDebug.PrintMessage(name + " Not Find Target Resource type " + resource_type.ToString());
            }
            return null;
        }

        public override string ToString()
        {
            return base.ToString() + " " + resources.Count;
        }
        /// <summary>
        /// Decodes the entity "&amp;amp;" in the name, so "Cats &amp;amp; Dogs" becomes "Cats &amp;
        /// Dogs", and replaces a null resources list with an empty one. Other entities stay as they
        /// are.
        /// </summary>
        public void CheckAndFixNullError()
        {
            try
            {
                if (!string.IsNullOrEmpty(name) && name.Contains("&amp;"))
                {
                    name = name.Replace("&amp;", "&");
                }
                if (resources == null)
                {
                    resources = new List<PromotResponseBodyResourceInfo>();
                }
            }
            catch (Exception e)
            {
                PromotDebug.LogError(" CheckAndFixNullError " + name + " Exception " + e.Message);
                return;
            }
        }
        /// <summary>
        /// Normalises each entry in order; a null or empty list is left as it is. A null entry
        /// throws inside the loop, and the catch logs it and returns, leaving the entries after it
        /// untouched.
        /// </summary>
        public static void CheckAndFixNullError(List<PromotResponseBodyGameInfoAndResource> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].CheckAndFixNullError();
                }
            }
            catch (Exception e) {
                PromotDebug.LogError("List CheckAndFixNullError  Exception " + e.Message);
                return;
            }
        }
    }

    /// <summary>
    /// 资源内容
    /// </summary>
    [Serializable]
    public class PromotResponseBodyResourceInfo
    {
        /// <summary>
        /// 资源id
        /// </summary>
        public string resource_id;

        /// <summary>
        /// 资源类型，1 图标；2 截图
        /// </summary>
        public PromotResourceType resource_type;
        /// <summary>
        /// 资源名称
        /// </summary>
        public string name;
        /// <summary>
        /// 资源大小
        /// </summary>
        public string size;
        /// <summary>
        /// 资源 Hash
        /// </summary>
        public string md5;
        /// <summary>
        /// 资源地址，将服务器响应中url重命名，默认url
        /// </summary>
        public string url;

        /// <summary>
        /// 获取资源文件存储名字 -->> 图标/截图类型 + resource_id + .jpg/Name Last .type
        /// </summary>
        public string GetCacheFileName()
        {
            // Builds "<type number>_<resource_id><extension>", taking the extension from the last
            // dot in name. For example, type 1, id "abc" and name "icon.png" give "1_abc.png". A
            // name without a dot is appended whole, so "icon" gives "1_abcicon".
            string lastTypeStr = name;
            int lastIndex = lastTypeStr.LastIndexOf(".");
            if (lastIndex != -1)
            {
                lastTypeStr = lastTypeStr.Substring(lastIndex);
            }
            lastTypeStr = ((int)resource_type).ToString() + "_" + resource_id + lastTypeStr;
            return ToFileName(lastTypeStr);
        }

        /// <summary>
        /// Replaces both slash kinds explicitly, since the platform's invalid-character set need
        /// not contain both, and also any other invalid file-name character, with '_'. For example,
        /// "1_a/b.png" becomes "1_a_b.png".
        /// </summary>
        private static string ToFileName(string value)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '/' || chars[i] == '\\' || Array.IndexOf(invalid, chars[i]) != -1)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        public override string ToString()
        {
            return string.Format("({0},{1},{2})", resource_id, resource_type, url);
        }
        public string Info()
        {
            return string.Format("({0},{1},{2})", name, size, resource_type);
        }
    }
    #endregion//ResponseBody

    [System.Serializable]
    public class PromotResourceInfoLoaderArray
    {
        public PromotResourceType resourceType;
        public List<PromotResourceInfoLoader> loaders = new List<PromotResourceInfoLoader>();
        /// <summary>
        /// Finds the loader group for a resource type, or creates and appends an empty one.
        /// Repeated calls for the same type therefore return the same list object, and callers can
        /// add loaders to it directly.
        /// </summary>
        public static List<PromotResourceInfoLoader> GetLoaders(ref List<PromotResourceInfoLoaderArray> list, PromotResourceType resourceType)
        {
            PromotResourceInfoLoaderArray loaderArray;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].resourceType == resourceType)
                {
                    return list[i].loaders;
                }
            }
            loaderArray = new PromotResourceInfoLoaderArray(resourceType);
            list.Add(loaderArray);
            return loaderArray.loaders;
        }
        public PromotResourceInfoLoaderArray(PromotResourceType resourceType)
        {
            this.resourceType = resourceType;
        }
    }
    /// <summary>
    /// 单个资源下载器
    /// </summary>
    [System.Serializable]
    public class PromotResourceInfoLoader
    {
        public PromotResourceInfoLoaderState state = PromotResourceInfoLoaderState.None;
        public PromotResponseBodyResourceInfo resourceInfo = null;
        [HideInInspector]
        byte[] data;
        /// <summary>
        /// Built lazily by GetSprite; ResetInfo destroys it together with its texture.
        /// </summary>
        Sprite _sprite;
        /// <summary>
        /// The cache file path, set by SetData or looked up by GetFilePath; null or "" means it is
        /// not known yet.
        /// </summary>
        string _filePath;

        /// <summary>
        /// True for both the immediate and the delayed request state, so either counts as a request
        /// in flight.
        /// </summary>
        public bool InRequesting
        {
            get
            {
                return state == PromotResourceInfoLoaderState.InRequesting ||
                    state == PromotResourceInfoLoaderState.DelayInRequesting;
            }
        }
        /// <summary>
        /// Asks PromotCache for the cache-directory path that belongs to this resource's cache file
        /// name.
        /// </summary>
        public string GetCachesDirFilePath() {
            return PromotCache.CheckCachesDirFileExitPath(resourceInfo.GetCacheFileName());
        }

        public void SetData(byte[] array, bool cacheFile = false)
        {
            // Accepts the bytes only when they are non-empty, an expected MD5 is present and the
            // hash matches. The cheaper checks come first, so empty data is never hashed. Accepted
            // bytes are written to the cache, the returned path is kept and the state becomes
            // Success; anything else clears the data and sets Failed.
            if (array != null && array.Length != 0 && !string.IsNullOrEmpty(resourceInfo.md5) && CheckMd5(array, resourceInfo.md5))
            {
                data = array;

                //保存文件
                _filePath = PromotCache.SaveFileToCachesDir(resourceInfo.GetCacheFileName(), data, false);
                state = PromotResourceInfoLoaderState.Success;
            }
            else
            {
                PromotDebug.LogError("Error Data File MD5" + resourceInfo.ToString());
                data = null;
                state = PromotResourceInfoLoaderState.Failed;
            }
        }
        // 检查MD5值
        public static bool CheckMd5(byte[] bs, string fileMd5Value)
        {
            //MD5文件检验
            byte[] result = MD5.Create().ComputeHash(bs);
            // Each byte becomes two lowercase hex digits (0x0A gives "0a"), so the 16-byte MD5
            // gives a 32-character string.
            string fileMd5 = "";
            for (int i = 0; i < result.Length; i++)
            {
                fileMd5 += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            fileMd5 = fileMd5.PadLeft(32, '0');
            // string.Equals is ordinal and case-sensitive, so an expected hash written in
            // uppercase does not match the lowercase form computed above.
            bool isMatch = string.Equals(fileMd5Value, fileMd5);
            if (!isMatch) {
                PromotDebug.LogError(string.Format("FileMD5:{0}, current md5 {1}", fileMd5Value, fileMd5));
            }
            return isMatch;
        }

        /// <summary>
        /// Starts in None with no data; nothing is available until SetData accepts bytes.
        /// </summary>
        public PromotResourceInfoLoader(PromotResponseBodyResourceInfo resourceInfo)
        {
            this.resourceInfo = resourceInfo;
            state = PromotResourceInfoLoaderState.None;
        }

        /// <summary>
        /// Clears the cached sprite, bytes and path so nothing from the previous resource is
        /// reused; the old sprite and its texture are destroyed.
        /// </summary>
        public void ResetInfo(PromotResponseBodyResourceInfo resourceInfo)
        {
            this.resourceInfo = resourceInfo;
            if (_sprite != null)
            {
                // Sprite.Create does not take ownership of the texture, so destroying only the
                // sprite would leave the texture made in GetSprite in memory.
                UnityEngine.Object.Destroy(_sprite.texture);
                UnityEngine.Object.Destroy(_sprite);
            }
            _sprite = null;
            data = null;
            _filePath = "";
            state = PromotResourceInfoLoaderState.None;
        }

        /// <summary>
        /// byte[] 解析成 sprite
        /// </summary>
        /// <returns>The sprite.</returns>
        public Sprite GetSprite()
        {
            // Returns the sprite built earlier, so the bytes are decoded at most once until
            // ResetInfo.
            if (_sprite != null)
            {
                return _sprite;
            }

            // Before SetData succeeds, or after a failure, nothing is decoded and null is
            // returned.
            if (state == PromotResourceInfoLoaderState.Success)
            {
                if (data != null && data.Length == 0)
                {
                    PromotDebug.LogError("Data Load Error with empty");
                    return _sprite;
                }
                try
                {
					// 512x512 is only a starting size: LoadImage resizes the texture to the
					// decoded image, and the sprite rect below reads the new width and height,
					// with a centre pivot.
					Texture2D texture = new Texture2D(512,512,TextureFormat.RGB24,false);
                    texture.LoadImage(data);

                    _sprite = Sprite.Create(texture,
                        new Rect(0, 0, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f));

                }
                catch (Exception e)
                {
                    // Any exception here moves the loader to Failed and drops the bytes, so later
                    // calls return null without trying again.
                    PromotDebug.LogError(resourceInfo.url + "except :" + e.Message);
                    _sprite = null;
                    data = null;
                    state = PromotResourceInfoLoaderState.Failed;
                }
            }
            return _sprite;
        }

        /// <summary>
        /// byte[] 保存成 cachesFile
        /// </summary>
        /// <returns>The file path.</returns>
        public string GetFilePath()
        {
            // Returns the path kept from SetData. Otherwise, for a loader in Success, it asks the
            // cache for the path; an exception marks the loader Failed and gives "".
            if (!string.IsNullOrEmpty(_filePath))
            {
                return _filePath;
            }

            if (state == PromotResourceInfoLoaderState.Success)
            {
                if (data != null && data.Length == 0)
                {
                    PromotDebug.LogError("Data Load Error with empty");
                    return _filePath;
                }
                try
                {
                    _filePath = GetCachesDirFilePath();
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(resourceInfo.url + "except :" + e.Message);
                    _filePath = "";
                    data = null;
                    state = PromotResourceInfoLoaderState.Failed;
                }
            }
            return _filePath;
        }

        /// <summary>
        /// 移除对应Id
        /// </summary>
        public static bool RemoveWithCheck(ref List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            // Removes only the first loader with a matching resource_id, not matched by object
            // identity, and reports whether one was removed.
            int index = IndexOf(list, infoLoader);
            if (index != -1)
            {
                list.RemoveAt(index);
            }
            return index != -1;
        }
        /// <summary>
        /// 添加对应Id
        /// </summary>
        public static void AddWithCheck(ref List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            // Skips the add when a loader with the same resource_id is already present, so adds
            // through this method keep one loader per resource id.
            if (!Contains(list, infoLoader))
            {
                list.Add(infoLoader);
            }
        }
        /// <summary>
        /// 检测是否包含对应资源Id
        /// </summary>
        public static bool Contains(List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            return IndexOf(list, infoLoader) != -1;
        }
        /// <summary>
        /// 寻找对应Id对应的索引
        /// </summary>
        public static int IndexOf(List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            return IndexOf(list, infoLoader.resourceInfo);
        }
        /// <summary>
        /// 寻找对应Id对应的索引
        /// </summary>
        public static int IndexOf(List<PromotResourceInfoLoader> list, PromotResponseBodyResourceInfo resourceInfo)
        {
            // Compares resource_id alone, so two different loaders for the same resource count as
            // equal. The list entries and the argument all need a resourceInfo.
            return list.FindIndex(x => { return x.resourceInfo.resource_id == resourceInfo.resource_id; });
        }

        public override string ToString()
        {
            // Prints "(id,state)", such as "(abc,Success)", or a placeholder in place of the id
            // when no resource info is set.
            return string.Format("({0},{1})", resourceInfo != null ? resourceInfo.resource_id : "Null Resource Info", state.ToString());
        }
    }
}
