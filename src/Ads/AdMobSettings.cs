/*
 * Asset holding the per-platform AdMob app IDs, the banner and video ad unit IDs for release and
 * test use, the Vungle placement IDs, and the banner position. It is created from the Scriptable
 * Objects menu and edited in the inspector.
 */
using GoogleMobileAds.Api;
using UnityEngine;

namespace Ads
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "AdMobSettings", menuName = "Scriptable Objects/AdMob Settings")]
    public class AdMobSettings : ScriptableObject
    {
        [Header("Android")]
        public string AndroidAppId;
        public AdIds AndroidReleaseIds;
        public string AndroidVunglePlacementId;

        [Header("Android Test Ids")]
        public AdIds AndroidTestIds;

        [Header("iOS")]
        public string AppleAppId;
        public string AppleVunglePlacementId;
        public AdIds AppleReleaseIds;

        [Header("iOS Test Ids")]
        public AdIds AppleTestIds;

        /// <summary>
        /// New assets default to the bottom position.
        /// </summary>
        public AdPosition AdPosition = AdPosition.Bottom;

        [System.Serializable]
        public class AdIds
        {
            public string BannerAdUnitId;
            public string VideoAdUnitId;
        }
    }
}
