// Stand-in for Unity Ads (UnityEngine.Advertisements): plays no ad and, as the SDK's test mode
// does, reports at once that the ad finished.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed, Skipped, Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static void Show(string placementId, ShowOptions showOptions)
        {
            Engine.Log("[ads] " + placementId + ": " + ShowResult.Finished);
            showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
