// Stand-in for the Google Mobile Ads (AdMob) Unity plugin (namespaces GoogleMobileAds and
// GoogleMobileAds.Api), used by src/Admob.cs. No ad service exists here: an ad never loads,
// IsLoaded() is always false, Show() does nothing and the events never fire.
using System;

namespace GoogleMobileAds
{
    // Placeholder: src/Admob.cs has `using GoogleMobileAds;` but uses nothing from this namespace
    // itself (only from GoogleMobileAds.Api); a type here keeps that using directive valid.
    internal static class GoogleMobileAdsNamespacePlaceholder
    {
    }
}

namespace GoogleMobileAds.Api
{
    /// <summary>Settings for an ad load; built with new AdRequest.Builder().Build().</summary>
    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    /// <summary>A full-screen ad for one ad unit id. It never loads.</summary>
    public class InterstitialAd
    {
        public InterstitialAd(string adUnitId)
        {
        }

        // Never raised: handlers are accepted and dropped.
        public event EventHandler<EventArgs> AdLoaded { add { } remove { } }
        public event EventHandler<EventArgs> AdFailedToLoad { add { } remove { } }
        public event EventHandler<EventArgs> AdClosed { add { } remove { } }

        /// <summary>Does nothing; no ad gets loaded and no event follows.</summary>
        public void LoadAd(AdRequest request)
        {
        }

        /// <summary>Always false.</summary>
        public bool IsLoaded()
        {
            return false;
        }

        /// <summary>Does nothing.</summary>
        public void Show()
        {
        }

        /// <summary>Does nothing.</summary>
        public void Destroy()
        {
        }
    }
}
