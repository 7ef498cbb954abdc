/*
 * Resolves the player's country code, caching the last geo-IP result in obscured prefs and asking
 * a web geo-IP service at most once an hour unless a check is forced. Awake loads the cached
 * GeoData into a static field, and GetCountryCode either settles a promise from that cache at once
 * or starts a request coroutine that settles it later. Each request coroutine polls with a
 * five-second timeout, parses the JSON into GeoData, then persists it with a UTC timestamp and
 * resolves. On timeout, network error or parse failure, the promise falls back to the cached code,
 * or rejects with the NoGeoData message when nothing is cached.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using Utils;
using RSG;
using UnityEngine;

namespace Cloud
{
    public class CountryDetector : PersistentSingleton<CountryDetector>
    {
        /// <summary>
        /// Static and shared by all paths; null means nothing was ever cached, which is what makes
        /// GetCountryCode and ErrorHandler reject.
        /// </summary>
        private static GeoData _geoData;
        /// <summary>
        /// Minutes a cached result stays fresh: a stamp 45 minutes old reuses the cache, one 61
        /// minutes old triggers a new request.
        /// </summary>
        private const int RequestIntervalMins = 60;

        /// <summary>
        /// Seconds, summed from Time.deltaTime, so the limit follows scaled game time.
        /// </summary>
        public const int Timeout = 5;
        public const string Error = "NoGeoData";

        private const string FreeGeoIpUrl = "https://freegeoip.net/json/";
        private const string IpApiUrl = "http://ip-api.com/json";

        public override void Awake()
        {
            base.Awake();
            // An empty default means no saved data, leaving _geoData null.
            string json = ObscuredPrefs.GetString(PrefNames.GeoData, string.Empty);
            if (!string.IsNullOrEmpty(json))
            {
                _geoData = JsonUtility.FromJson<GeoData>(json);
            }
        }

        public Promise<string> GetCountryCode(bool forceInternetCheck)
        {
            var lastGeoRequestTime = ObscuredPrefs.GetString(PrefNames.LastGeoRequestTime, string.Empty);
            // A missing or unparsable stamp becomes DateTime.MinValue, so the interval check
            // passes and a request is made.
            if (!DateTime.TryParse(lastGeoRequestTime, out var requestTime))
                requestTime = DateTime.MinValue;
            // The stored round-trip string may parse as local time; converting to UTC keeps the
            // subtraction against UtcNow consistent.
            requestTime = requestTime.ToUniversalTime();
            if (forceInternetCheck || (DateTime.UtcNow - requestTime).TotalMinutes > RequestIntervalMins)
            {
                var promise = new Promise<string>();
                // The caller gets a pending promise that the coroutine settles through
                // SuccessHandler or ErrorHandler.
                StartCoroutine(FreeGeoIpRequest(promise));
                return promise;
            }

            // Within the interval the promise is settled synchronously from the cache, with no
            // network call.
            var p = new Promise<string>();
            if (_geoData == null)
            {
                p.Reject(new Exception(Error));
            }
            else
            {
                p.Resolve(_geoData.CountryCode);
            }

            return p;
        }

        private IEnumerator FreeGeoIpRequest(Promise<string> promise)
        {
            var www = new WWW(FreeGeoIpUrl);

            var timeouted = false;
            var timer = 0.0f;
            while (!www.isDone)
            {
                // Checked before adding the frame time, so the loop gives up on the first frame
                // after more than five seconds.
                if (timer > Timeout)
                {
                    timeouted = true;
                    break;
                }

                timer += Time.deltaTime;
                yield return null;
            }

            if (timeouted)
            {
                www.Dispose();
                ErrorHandler(promise);
                yield break;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogErrorFormat("`{0}` error: {1}", FreeGeoIpUrl, www.error);
                // Host-resolution failures, typical when offline, are logged but kept out of
                // analytics.
                if (!www.error.Contains("Could not resolve host"))
                {
                    GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, $"freegeoip error: {www.error}");
                }
                ErrorHandler(promise);
                yield break;
            }

            try
            {
                // A parse or mapping exception is caught below, so _geoData is replaced only by
                // fully built data.
                var data = JsonUtility.FromJson<FreeGeoIpData>(www.text);
                _geoData = new GeoData(data);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("json parse error: {0}", e.Message);
                GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, $"freegeoip json parse error, www.text: `{www.text}`");
                ErrorHandler(promise);
                yield break;
            }

            SuccessHandler(promise);
        }

        /// <summary>
        /// Same flow as FreeGeoIpRequest but against ip-api, mapping its field names and logging
        /// the raw response.
        /// </summary>
        private IEnumerator IpApiRequest(Promise<string> promise)
        {
            var www = new WWW(IpApiUrl);

            var timeouted = false;
            var timer = 0.0f;
            while (!www.isDone)
            {
                if (timer > Timeout)
                {
                    timeouted = true;
                    break;
                }

                timer += Time.deltaTime;
                yield return null;
            }

            if (timeouted)
            {
                www.Dispose();
                ErrorHandler(promise);
                yield break;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogErrorFormat("`{0}` error: {1}", IpApiUrl, www.error);
                if (!www.error.Contains("Could not resolve host"))
                {
                    GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, $"ip-api error: {www.error}");
                }
                ErrorHandler(promise);
                yield break;
            }

            Debug.LogFormat("json: {0}", www.text);
            try
            {
                var ipApiData = JsonUtility.FromJson<IpApiData>(www.text);
                _geoData = new GeoData(ipApiData);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("json parse error: {0}", e.Message);
                GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, $"ip-api json parse error, www.text: `{www.text}`");
                ErrorHandler(promise);
                yield break;
            }

            SuccessHandler(promise);
        }

        private void SuccessHandler(Promise<string> promise)
        {
            // Saving the data and an "O" timestamp lets the next Awake reload it and the next
            // interval check measure from now.
            ObscuredPrefs.SetString(PrefNames.GeoData, JsonUtility.ToJson(_geoData));
            ObscuredPrefs.SetString(PrefNames.LastGeoRequestTime, DateTime.UtcNow.ToString("O"));
            promise.Resolve(_geoData.CountryCode);
        }

        /// <summary>
        /// Failures degrade to the stale cached code instead of rejecting whenever anything was
        /// cached.
        /// </summary>
        private void ErrorHandler(Promise<string> promise)
        {
            if (_geoData == null)
            {
                promise.Reject(new Exception(Error));
            }
            else
            {
                promise.Resolve(_geoData.CountryCode);
            }
        }
    }
}
