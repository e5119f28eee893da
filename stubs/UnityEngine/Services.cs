// Stand-in for Unity Analytics (events are printed to standard output) and Unity Ads (ready once
// initialised; every ad shown reports Finished at once).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            Console.WriteLine("Analytics " + customEventName);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            StringBuilder sb = new StringBuilder("Analytics ").Append(customEventName).Append(" {");
            bool first = true;
            if (eventData != null)
                foreach (KeyValuePair<string, object> pair in eventData)
                {
                    if (!first) sb.Append(",");
                    sb.Append(pair.Key).Append("=").Append(pair.Value);
                    first = false;
                }
            Console.WriteLine(sb.Append("}").ToString());
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        /// <summary>
        /// Always false in this stub; Unity reports true while an ad is on screen.
        /// </summary>
        public static bool isShowing { get { return false; } }

        /// <summary>
        /// Both arguments are ignored here; Unity uses the game id to reach its ads service.
        /// </summary>
        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }

        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
