// Stand-in for the Google Mobile Ads Unity plug-in (v3 era), GoogleMobileAds.Api: MobileAds,
// AdRequest, AdSize, AdPosition and the event arguments. An ads stand-in: no ad network is reached;
// ads load on the next frame and their events are raised from the frame loop.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    /// <summary>Sets up the ads SDK; the stand-in has nothing to set up.</summary>
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }

    /// <summary>An ad request, made by AdRequest.Builder.</summary>
    public class AdRequest
    {
        private AdRequest()
        {
        }

        /// <summary>Builds a request.</summary>
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    /// <summary>A banner's size: the standard 320x50 dp banner, or a smart banner that fits the screen.</summary>
    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(50, false);

        public static readonly AdSize SmartBanner = new AdSize(0, true);

        private readonly int _height;
        private readonly bool _smart;

        private AdSize(int height, bool smart)
        {
            _height = height;
            _smart = smart;
        }

        /// <summary>The height in screen pixels (the screen is taken as 360 dp wide).</summary>
        internal float HeightInPixels()
        {
            float density = UnityEngine.Screen.width / 360f;
            if (!_smart)
            {
                return _height * density;
            }

            float screenDp = UnityEngine.Screen.height / density;
            return (screenDp <= 400f ? 32f : screenDp <= 720f ? 50f : 90f) * density;
        }
    }

    /// <summary>Where a banner sits; the value is the plug-in's, as assets store it.</summary>
    public enum AdPosition
    {
        Bottom = 1
    }

    /// <summary>Why an ad did not load.</summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>The reward of a rewarded video.</summary>
    public class Reward : EventArgs
    {
        public string Type { get; set; }

        public double Amount { get; set; }
    }
}
