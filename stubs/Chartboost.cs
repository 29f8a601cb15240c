// Stand-in for the Chartboost ads SDK (namespace ChartboostSDK), used by src/AdChartBoost.cs.
// No ad service exists here: the SDK never initializes, no interstitial is ever cached or shown,
// and the events never fire.
using System;

namespace ChartboostSDK
{
    /// <summary>Named place in the game where an ad is shown.</summary>
    public sealed class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        readonly string m_name;

        CBLocation(string name)
        {
            m_name = name;
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Why an ad failed to load; second argument of didFailToLoadInterstitial (src/ never reads
    /// it, and nothing ever fails to load here since nothing loads).
    /// </summary>
    public enum CBImpressionError
    {
        Unknown,
    }

    /// <summary>
    /// The SDK entry point. A component (as the SDK object lives on a prefab); everything the game
    /// uses is static.
    /// </summary>
    public class Chartboost : UnityEngine.MonoBehaviour
    {
        // Never raised: handlers are accepted and dropped.
        public static event Action<bool> didInitialize { add { } remove { } }
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial { add { } remove { } }
        public static event Action<CBLocation> didDismissInterstitial { add { } remove { } }
        public static event Action<CBLocation> didCloseInterstitial { add { } remove { } }
        public static event Action<CBLocation> didClickInterstitial { add { } remove { } }
        public static event Action<CBLocation> didCacheInterstitial { add { } remove { } }

        /// <summary>Does nothing.</summary>
        public static void setAutoCacheAds(bool autoCacheAds)
        {
        }

        /// <summary>Always false: the SDK never initializes.</summary>
        public static bool isInitialized()
        {
            return false;
        }

        /// <summary>Does nothing; no interstitial gets cached.</summary>
        public static void cacheInterstitial(CBLocation location)
        {
        }

        /// <summary>Does nothing.</summary>
        public static void showInterstitial(CBLocation location)
        {
        }

        /// <summary>Always false.</summary>
        public static bool hasInterstitial(CBLocation location)
        {
            return false;
        }
    }
}
