/*
 * Static logging helpers on Unity's Debug console that tag each message with the seconds since
 * startup. Log writes only after SetDebug(true) turns on the shared flag, which starts false.
 * LogError and PrintMessage always write. The context overloads pass a Unity object along with the
 * message.
 */
using UnityEngine;



namespace PromotSystem{
	public class PromotDebug
	{
        public const string WaitForLastOneRequest = "Wait For Last One Request";
        public const string HasDisablePromot = "Has Disable Promot";
        public const string HasReachTheEnd = "Has Reach The End";

		private static bool _showDebugLog ;
        public static bool showDebugLog
        {
            get {
                return _showDebugLog ;
            }
        }

		public static void SetDebug (bool flag){
			_showDebugLog = flag;
		}

        public static void Log(string message)
        {
			if (showDebugLog) {
                Debug.Log(AppendTime(message));
			}
        }

        public static void Log(string message, UnityEngine.Object context)
        {
            if (showDebugLog)
            {
                Debug.Log(AppendTime(message), context);
            }
        }

        public static void LogError(string message)
        {
            Debug.LogError(AppendTime(message));
        }

        public static void LogError(string message, UnityEngine.Object context)
        {
            Debug.LogError(AppendTime(message), context);
        }

        public static void PrintMessage(string message)
        {
            Debug.Log(AppendTime(message));
        }

        public static void PrintMessage(string message, UnityEngine.Object context)
        {
            Debug.Log(AppendTime(message), context);
        }

        /// <summary>
        /// Uses real time since startup in seconds, which timeScale does not affect. For example,
        /// "Has Reach The End" becomes "Has Reach The End -&gt; Time:12.5".
        /// </summary>
        public static string AppendTime(string message) {
            return message + " -> Time:" + Time.realtimeSinceStartup;
        }
    }
}
