// Stand-in for Unity Analytics (UnityEngine.Analytics): each event is a log line.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Only logs; Unity's CustomEvent sends the event and returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Engine.Log("[analytics] " + customEventName + " " + string.Join(" ", eventData.Select(d => d.Key + "=" + d.Value)));
        }
    }

    public static class AnalyticsEvent
    {
        public static void LevelStart(int levelIndex)
        {
            Engine.Log("[analytics] level_start level_index=" + levelIndex);
        }

        public static void LevelComplete(int levelIndex)
        {
            Engine.Log("[analytics] level_complete level_index=" + levelIndex);
        }
    }
}
