/*
 * Resolves a cache directory once per run and offers save, existence-check and trim helpers on top
 * of it. The directory depends on the platform. If it cannot be created or listed, the code falls
 * back to the app's own cache path, which is also stored in the shared static _SelfCacheDir. Every
 * helper reads CachesDir first, so resolution happens lazily on the first call. Trimming splits
 * files into videos and images by file-name prefix and keeps only the newest files of each group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PromotSystem
{
	public class PromotCache {

		// Local Cache Path 
		public const string filePathHead = "file:///";
		/// <summary>
		/// An empty value means not yet resolved; once set, CachesDir returns it without re-running
		/// the platform logic.
		/// </summary>
		static string _CachesDir = "";
		// CachesDir : Cache Path
		public static string CachesDir {
			get {
				if (!String.IsNullOrEmpty(_CachesDir))
					return _CachesDir;

				// Editor: two trailing path segments are dropped and cachePromot/ is appended. For
				// example "/a/b/c/d" becomes "/a/b/c", then "/a/b/", then "/a/b/cachePromot/".
				if (Application.isEditor) {
					_CachesDir = Application.temporaryCachePath;
					_SelfCacheDir = _CachesDir;

					var lastIndex = _CachesDir.LastIndexOf("/");
					_CachesDir = _CachesDir.Substring (0, lastIndex);

					lastIndex = _CachesDir.LastIndexOf("/");
					_CachesDir = _CachesDir.Substring (0, lastIndex + 1);
					_CachesDir += "cachePromot/";

				} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
					_CachesDir = Application.temporaryCachePath + "/";
					_SelfCacheDir = _CachesDir;
				} else if (Application.platform == RuntimePlatform.Android) {
					_CachesDir = Application.temporaryCachePath + "/";
					_SelfCacheDir = _CachesDir;
					// The path is cut at the first "Android" and cachePromot/ is appended, e.g.
					// "/storage/x/Android/data/pkg/cache/" becomes "/storage/x/cachePromot/".
					// Without a match, the app's own cache path is kept.
					var androidIndex = _CachesDir.IndexOf("Android");
					if (androidIndex != -1) {
						_CachesDir = _CachesDir.Substring(0, androidIndex);
						_CachesDir += "cachePromot/";
					}
				} else {
					_CachesDir = Application.streamingAssetsPath + "/";
					_SelfCacheDir = _CachesDir;
				}

				// Creating and then listing the folder tests that it is usable; any exception
				// switches to the app's own cache path.
				try {
					if (!Directory.Exists(_CachesDir)) {
						Directory.CreateDirectory(_CachesDir);
					}

					// This reads the property, but the field is already non-empty here, so it
					// returns at once instead of resolving again.
					Directory.GetFiles(CachesDir);

				} catch (System.Exception ex) {
					PromotSystem.PromotDebug.LogError ("PromotCache --> Common CacheFolder:" + _CachesDir + " Access Denied! --> Use Self Cache Folder:" + SelfCacheDir);

					_CachesDir = _SelfCacheDir;
				}

				PromotDebug.PrintMessage ("PromotCache.CachesDir:" + _CachesDir);

				return _CachesDir;
			}
		}

		static string _SelfCacheDir;
		/// <summary>
		/// Reading CachesDir first guarantees _SelfCacheDir has been assigned.
		/// </summary>
		public static string SelfCacheDir {
			get {
				if (!String.IsNullOrEmpty(CachesDir))
					return _SelfCacheDir;
				else
					return "";
			}
		}

		/// <summary>
		/// Plain string concatenation: no separator is inserted between the directory and the file
		/// name.
		/// </summary>
		public static string GetCacheFullPath(string fileName)
		{
			return (CachesDir + fileName); //返回文件全路径
		}

		/// <summary>
		/// 保存一个cache文件到cache文件夹中
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="data">Data.</param>
		public static string SaveFileToCachesDir(string fileName, byte [] data, bool overrideFile = false) {
			// The full path is returned both when bytes are written and when an existing file is
			// kept because overrideFile is false. An empty string means the check or the write
			// threw.
			var filePath = GetCacheFullPath (fileName);

			try {
				var isHasFile = File.Exists (filePath);
				if (overrideFile || !isHasFile) {
					try {
						File.WriteAllBytes(filePath,data);
					} catch (System.Exception ex) {
						PromotSystem.PromotDebug.LogError ("SaveFileToCachesDir WriteAllBytes :" + filePath + "-> bytes:" + data.Length + " ExceptionType " + ex.GetType ().FullName + " --> Error:" + ex.Message);
						filePath = String.Empty;
					}

				}
			} catch (Exception e) {

				PromotSystem.PromotDebug.LogError ("SaveFileToCachesDir " + filePath +
					" ExceptionType " + e.GetType ().FullName + " --> Error:" + e.Message);
				filePath = String.Empty;
			}
			return filePath;
		}

		public static bool CheckCachesDirFileExit(string fileName) {
			bool isExit;
			CheckCachesDirFileExit (fileName, out isExit);

			return isExit;
		}


		public static string CheckCachesDirFileExitPath(string fileName) {
			bool isExit;
			return CheckCachesDirFileExit (fileName, out isExit);
		}
		/// <summary>
		/// Yields true and the full path only when the file exists; a missing file or a thrown
		/// check gives false and an empty string.
		/// </summary>
		public static string CheckCachesDirFileExit(string fileName, out bool result){
			result = false;
			string filePath = "";
			try {
				filePath = GetCacheFullPath (fileName);
				result = File.Exists (filePath);
			} catch (System.Exception ex) {
				PromotSystem.PromotDebug.LogError ("CheckCachesDirFileExit Error:" + ex.Message);
			}

			if (!result)
				return String.Empty;
			return filePath;
		}


		/// <summary>
		/// A file counts as a video only when its name, after the directory prefix is stripped,
		/// starts with the ShortVideo enum's numeric value and an underscore. Every other file
		/// counts as an image. Exceptions from listing or deleting are not caught here.
		/// </summary>
		public static void ClaimCachesDirFiles(int maxVideoCount, int maxImageCount){
			var paths = Directory.GetFiles (CachesDir);
			var videos = new List<FileInfo> ();
			var images = new List<FileInfo> ();
			var videoHeader = ((int)PromotResourceType.ShortVideo).ToString() + "_";
			foreach (var item in paths) {
				FileInfo info = new FileInfo (item);
				if(item.Substring(CachesDir.Length).StartsWith(videoHeader)){
					videos.Add (info);
				}else{
					images.Add (info);
				}
			}

			PromotDebug.PrintMessage ("Video Count:" + videos.Count + " maxVideoCount:" + maxVideoCount);
			ClampFileCount (ref videos, maxVideoCount);

			PromotDebug.PrintMessage ("Image Count:" + images.Count + " maxImageCount:" + maxImageCount);
			ClampFileCount (ref images, maxImageCount);
		}

		/// <summary>
		/// A maxCount of zero or less means no limit. Files are sorted newest first by last write
		/// time and removed from the tail, so with 5 files and a limit of 3, indices 4 and 3 (the
		/// two oldest) are deleted. The log prints last access time, while ordering uses last write
		/// time.
		/// </summary>
		static void ClampFileCount(ref List<FileInfo> fileInfos, int maxCount){
			if (maxCount > 0 && fileInfos.Count > maxCount) {
				fileInfos.Sort (delegate(FileInfo a, FileInfo b) {
					return b.LastWriteTime.CompareTo (a.LastWriteTime);
				});
				for (int i = fileInfos.Count - 1; i >= maxCount; i--) {
					PromotDebug.PrintMessage ("Delete Cache File" + fileInfos [i].Name + " -> " + fileInfos [i].LastAccessTime.ToString ());
					File.Delete (fileInfos [i].FullName);
					fileInfos.RemoveAt (i);
				}
			}

		}

	}
}
