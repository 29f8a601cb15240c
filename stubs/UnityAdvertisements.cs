// Stand-in for Unity Ads (namespace UnityEngine.Advertisements), used by src/UnityAds.cs (and
// imported by src/MultiPlaySimp.cs). No ad service exists here: the platform is reported as not
// supported, nothing is ever initialized or ready, and Show() does nothing.
namespace UnityEngine.Advertisements
{
    /// <summary>How showing an ad ended.</summary>
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public static class Advertisement
    {
        /// <summary>Always false: there is no ad service.</summary>
        public static bool isSupported { get { return false; } }

        /// <summary>Always false: Initialize does not initialize anything.</summary>
        public static bool isInitialized { get { return false; } }

        /// <summary>Always false.</summary>
        public static bool isShowing { get { return false; } }

        /// <summary>Does nothing.</summary>
        public static void Initialize(string gameId)
        {
        }

        /// <summary>Always false: no ad is ever ready.</summary>
        public static bool IsReady()
        {
            return false;
        }

        /// <summary>Does nothing: no ad is shown.</summary>
        public static void Show()
        {
        }
    }
}
