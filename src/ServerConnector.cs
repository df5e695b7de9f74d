/*
 * Builds signed JSON POST requests to the promotion server and runs them as coroutines that
 * deliver typed responses to callbacks. Each public method builds a request body, ConnectAPI
 * prefixes the base address, and Connect signs the URL with a timestamp and a SHA1 sign. Connect
 * then posts the body through WWW, parses the reply with JsonCustom and treats code "0000" as
 * success. The static inActioning flag lets requests that opt in with checkActioning run one at a
 * time. Body objects are built when a method is called, but nothing is sent until the returned
 * enumerator is iterated, for example by StartCoroutine.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using UnityEngine;

namespace PromotSystem {
	public class ServerConnector {
		const string addressHeader = "https";
		const string addressIP = "promo-server.example";
		const string port = "8090";
		/// <summary>
		/// Public and mutable, so it can be replaced at runtime; every ConnectAPI call prefixes it
		/// to the endpoint path.
		/// </summary>
		public static string address = addressHeader + "://" + addressIP + ":" + port;

		/// <summary>
		/// Both values enter the signature hash; the key is also sent in the query string.
		/// </summary>
		const string appSecretId = "YOUR_APP_SECRET_ID";//online
		const string appKey = "YOUR_APP_KEY"; //online

		//is Game Enable Promot
		const string getGamePromotFlagAPI = "/game/promote/enable";

		//List the game which promoted
		const string getPromotGameListAPI = "/game/promote/active/list";
		const string getUnPromotGameListAPI = "/game/promote/inactive/list";

		//Get Promot Resources Url Path By Bundle
		const string getGameResourceListAPI = "/game/resource/list";

		//Events
		const string sendResourceDisplayedEventApi = "/statistic/resource/show";
		const string sendResourceClickEventApi = "/statistic/resource/click";
		const string sendGameStartEventApi = "/statistic/game/start";

		/// <summary>
		/// Spaces are removed and the characters are sorted before hashing, so the result depends
		/// only on which characters appear and how often, not on their order.
		/// </summary>
		static string GetSHA1(string input)
		{
			input = input.Replace (" ", "");
			List<char> chars = new List<char>(input);
			// Ascending by character code: "b a c" becomes "bac", then "abc".
			chars.Sort(delegate(char a, char b) {
				return a - b;
			});

			input = new string (chars.ToArray ());
			string returnValue = "";
			try
			{
				using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
				{
					Byte[] inputBytes = ASCIIEncoding.UTF8.GetBytes(input);
					// BitConverter gives dash-separated uppercase hex such as "0A-FF"; the dashes
					// are removed and the text is lowercased to "0aff", 40 characters for a SHA1
					// digest.
					returnValue=BitConverter.ToString(sha1.ComputeHash(inputBytes));
				}
				returnValue = returnValue.Replace ("-", "");
				returnValue = returnValue.ToLower ();
			}
			catch(Exception ex)
			{
				// On any failure the sign becomes an empty string and the request is still sent.
				returnValue = "";
				PromotDebug.LogError("SHA1 Error:" + ex.Message);
			}
			return returnValue;
		}


		static string GetTimeStamp() {
			// Milliseconds since 1970, as a long: they are far past int's range.
			return ((long) (DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0)).TotalMilliseconds).ToString ();
		}

		/// <summary>
		/// Because GetSHA1 sorts characters, the order of the concatenated parts does not change
		/// the sign.
		/// </summary>
		static string GetSign(string timeStamp, string bodyjsonData) {
			return GetSHA1 (timeStamp + bodyjsonData + appSecretId + appKey);
		}

		/// <summary>
		/// The sign is computed over the exact JSON string that Connect later posts; the URL is
		/// extended in place through ref.
		/// </summary>
		static string SignConnectUrl<T2>(ref string url, T2 jsonDataPost) {

			string jsonData = JsonCustom.ToJson (jsonDataPost);

			string timeStampValue = GetTimeStamp ();
			string signValue = GetSign (jsonData, timeStampValue);

			// The query carries the timestamp, the sign and the app key.
			url = url + "?timestamp=" + timeStampValue + "&sign=" + signValue + "&appkey=" + appKey;

			return jsonData;
		}



		/// <summary>
		/// Shared by every request started with checkActioning true; requests with false neither
		/// read nor set it.
		/// </summary>
		private static bool _inActioning = false;
		public static bool inActioning{
			get{
				return _inActioning;
			}
			// The internal setter lets other classes in the assembly clear a stuck flag.
			internal set{
				_inActioning = value;
			}
		}
				

		//Request List Which Game Promot by Bundle
		public static IEnumerator RequestGamePromotFlag(string bundle, PromotPlatformType platform, System.Action<PromotResponseBodyPromotFlag> successCallback, System.Action<string> faillCallback) {
			// Checked: refused while another checked request is running.
			PromotRequestBodyGameKey jsonObject = new PromotRequestBodyGameKey (bundle, platform);
			return ConnectAPI<PromotResponseBodyPromotFlag, PromotRequestBodyGameKey> (getGamePromotFlagAPI, jsonObject, successCallback, faillCallback, true);
		}

		public static IEnumerator RequestPromotGameList(string bundle, PromotPlatformType platform, System.Action<PromotResponseBodyOnPromotGames> successCallback, System.Action<string> faillCallback, params PromotResourceType[] resource_type) {
			PromotRequestBodyResourceType jsonObject = new PromotRequestBodyResourceType (bundle, platform, resource_type);
			// Unchecked: can run alongside any other request.
			return ConnectAPI<PromotResponseBodyOnPromotGames,PromotRequestBodyResourceType> (getPromotGameListAPI, jsonObject, successCallback, faillCallback, false);
		}


		//Request Promot Game Info Data
		public static IEnumerator RequestGamePromotResources(System.Action<PromotResponseBodyAdditionPromotGames> successCallback, System.Action<string> faillCallback, params PromotRequestBodyGameResource [] _game_ids) {
			PromotRequestBodyGameResourceList jsonObject = new PromotRequestBodyGameResourceList (_game_ids);
			return ConnectAPI<PromotResponseBodyAdditionPromotGames, PromotRequestBodyGameResourceList> (getGameResourceListAPI, jsonObject, successCallback, faillCallback, false);
		}

		public static IEnumerator RequestUnPromotGameList(string bundle, PromotPlatformType platform, int pageIndex, System.Action<PromotResponseBodyUnPromotGames> successCallback, System.Action<string> faillCallback, params PromotResourceType [] resource_type) {
			PromotRequestBodyResourceTypeAndPage jsonObject = new PromotRequestBodyResourceTypeAndPage (bundle, platform, pageIndex, resource_type);
			// Checked, like the promotion-flag request.
			return ConnectAPI<PromotResponseBodyUnPromotGames,PromotRequestBodyResourceTypeAndPage> (getUnPromotGameListAPI, jsonObject, successCallback, faillCallback, true);
		}





		/// <summary>
		/// The caller decides whether this event takes part in the busy-flag check.
		/// </summary>
		public static IEnumerator SendGameStartEvent(string bundle, PromotPlatformType platform, System.Action<PromotResponseBodyMessage> successCallback, System.Action<string> faillCallback, bool checkActioning) {
			return SendPromotEvent (sendGameStartEventApi, bundle, platform, successCallback, faillCallback, checkActioning);
		}
			
			
		public static IEnumerator SendClickEvenst(System.Action<PromotResponseBodyMessage> successCallback, System.Action<string> faillCallback, bool checkActioning, params PromotEventBodyPromotIDs[] promotIds) {
			return SendPromotEvent(sendResourceClickEventApi, successCallback, faillCallback, checkActioning, promotIds);
		}
			
		public static IEnumerator SendDisplayedEvenst(System.Action<PromotResponseBodyMessage> successCallback, System.Action<string> faillCallback, bool checkActioning, params PromotEventBodyPromotIDs[] promotIds) {
			return SendPromotEvent(sendResourceDisplayedEventApi, successCallback, faillCallback, checkActioning, promotIds);
		}

		static IEnumerator SendPromotEvent(string api, string bundle, PromotPlatformType platform, System.Action<PromotResponseBodyMessage> successCallback, System.Action<string> faillCallback, bool checkActioning) {
			// Event bodies carry Unity's device unique identifier alongside the bundle and
			// platform.
			PromotEventBodyClientDevice jsonObject = new PromotEventBodyClientDevice (SystemInfo.deviceUniqueIdentifier, bundle, platform);
			return ConnectAPI<PromotResponseBodyMessage, PromotEventBodyClientDevice> (api, jsonObject, successCallback, faillCallback, checkActioning);
		}

		static IEnumerator SendPromotEvent(string api, System.Action<PromotResponseBodyMessage> successCallback, System.Action<string> faillCallback, bool checkActioning, PromotEventBodyPromotIDs[] promotIds) {
			PromotEventBodyDeviceAndPromotIds jsonObject = new PromotEventBodyDeviceAndPromotIds (SystemInfo.deviceUniqueIdentifier, promotIds);
			return ConnectAPI<PromotResponseBodyMessage,PromotEventBodyDeviceAndPromotIds> (api, jsonObject, successCallback, faillCallback, checkActioning);
		}


		/// <summary>
		/// Constraining T to PromotResponseBodyMessage gives Connect the code field and
		/// CheckAndFixNullError.
		/// </summary>
		static IEnumerator ConnectAPI<T, T2> (string api, T2 jsonDataPost, System.Action<T> successCallback, System.Action<string> faillCallback, bool checkActioning) where T : PromotResponseBodyMessage {
			return Connect<T,T2> (address + api, jsonDataPost, successCallback, faillCallback, checkActioning);
		}

		static IEnumerator Connect<T, T2> (string url, T2 jsonDataPost, System.Action<T> successCallback, System.Action<string> faillCallback, bool checkActioning) where T : PromotResponseBodyMessage {

			// While another checked request runs, this one is refused: the fail callback is called
			// and nothing is sent.
			if (checkActioning && inActioning) {
				InvokeAction<string> (faillCallback, PromotDebug.WaitForLastOneRequest);
				yield break;
			}

			// Set before the first yield, so a checked call started during the wait sees the flag
			// as busy.
			if (checkActioning)
				inActioning = true;

			string originUrl = url;
			PromotDebug.Log ("Start Connect:" + url);
			// The URL variable now holds the signed URL; originUrl keeps the bare one for the
			// timing log.
			var requestJsonText = SignConnectUrl<T2> (ref url, jsonDataPost);
			float sendTime = Time.realtimeSinceStartup;
			PromotDebug.Log ("Start Connect Body:" + requestJsonText);
			// Supplying post data makes WWW send a POST; yielding suspends the coroutine until the
			// reply arrives.
			WWW www = new WWW(url, Encoding.UTF8.GetBytes(requestJsonText));
			yield return www;

			try {
				if (string.IsNullOrEmpty(www.error))
				{
					bool jsonContentOK = false;

					PromotDebug.Log("url:" + url + " -> Result Text:" + www.text);
					// jsonContentOK stays false when parsing fails.
					T responseValue = JsonCustom.ToObject<T>(www.text, ref jsonContentOK);


					// Cleared before any callback runs, so a callback can start another checked
					// request.
					if (checkActioning)
						inActioning = false;
					PromotDebug.Log (originUrl + " Use Time:" + (Time.realtimeSinceStartup - sendTime));

					// Failure covers unparseable text, a null result, or any code other than
					// "0000".
					if (!jsonContentOK || responseValue == null || responseValue.code != "0000") {
						InvokeAction<string> (faillCallback, " www.Text " + www.text);
					}
					else {
						
						try {
							// Nulls are fixed up before the success callback. An exception thrown
							// by the callback is only logged, and the fail callback is not called.
							responseValue.CheckAndFixNullError ();
							successCallback (responseValue);
						} catch (System.Exception ex) {
							PromotDebug.LogError ("End Connect:" + url + " success callback Error:" + ex.Message);
						}

					}
				}else
				{
					if (checkActioning)
						inActioning = false;
					InvokeAction<string> (faillCallback, "www.Error:" + www.error + " www.Text " + www.text);
				}
			} catch (System.Exception e) {
				// Exceptions elsewhere in handling are only logged; no callback runs in that case.
				PromotDebug.LogError("Connect " + url + ", Exception:" + e.Message);
			} finally {
				// Clears the busy flag even when handling throws, so later checked requests are
				// not blocked, and releases the request.
				if (checkActioning)
					inActioning = false;
				www.Dispose();
			}
		}


		/// <summary>
		/// Null-safe invokers: a missing callback is skipped silently.
		/// </summary>
		static void InvokeAction<T>(System.Action<T> action, T obj) {
			if (action != null) {
				action (obj);
			}
		}
		static void InvokeAction(System.Action action) {
			if (action != null) {
				action ();
			}
		}
	}
}
