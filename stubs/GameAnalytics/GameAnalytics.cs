// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK.GameAnalytics): nothing is sent;
// each event is logged with Debug.Log("GameAnalytics: ...").
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Logs analytics events, e.g. "GameAnalytics: design store:validation_ok:x" or
    /// "GameAnalytics: resource Sink Gems 5 TowerItem continue".
    /// </summary>
    public static class GameAnalytics
    {
        /// <summary>
        /// Each event method joins a kind word ("design", "resource", "progression" or "error") and
        /// its arguments with single spaces, writes numbers in the invariant culture so a decimal
        /// point never becomes a comma, and hands the line to Record, which adds the prefix.
        /// </summary>
        public static void NewDesignEvent(string eventName)
        {
            Record("design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Record("design " + eventName + " " + Number(eventValue));
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource " + flowType + " " + currency + " " + Number(amount) + " " + itemType + " " + itemId);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Record("progression " + progressionStatus + " " + progression01 + " " + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            Record("progression " + progressionStatus + " " + progression01 + " " + progression02 + " " + score.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Record("error " + severity + " " + message);
        }

        private static string Number(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static void Record(string line)
        {
            Debug.Log("GameAnalytics: " + line);
        }
    }
}
