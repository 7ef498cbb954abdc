/*
 * Decides when to show the rate-game popup, and persists across scenes. Start records the first
 * launch time once, and destroys the observer if the save's RateGame flag is already off. Each
 * switch to the "Location" scene runs CheckRateConditions. Before any popup view, it needs either
 * enough hours since first launch or enough total crowns. After that, it needs RateIntervalHours
 * since the last view. LoadRatePopup stamps the view time, loads and caches the asset bundle, and
 * puts the prefab under the main canvas. It then passes the prefab to MainUiSystem as a popup.
 */
using System;
using System.Collections;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using Saves;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Debug = UnityEngine.Debug;

namespace UI {
   public class RateGameObserver : PersistentSingleton<RateGameObserver> {
      public OtherSettings Settings;
      private AssetBundle RateBundle;

      private const string CanvasTag = "MainCanvas";

      /// <summary>
      /// Falls back to the OtherSettings resource when none is assigned in the inspector.
      /// </summary>
      public override void Awake() {
         base.Awake();
         if (Settings == null) {
            Settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
         }
      }

      private void Start() {
         // An empty string marks a missing value, so the first launch time is written only once,
         // in the round-trip "O" format.
         string firstStartTimeStr = ObscuredPrefs.GetString(PrefNames.FirstStartTime, string.Empty);
         if (string.IsNullOrEmpty(firstStartTimeStr)) {
            ObscuredPrefs.SetString(PrefNames.FirstStartTime, DateTime.UtcNow.ToString("O"));
         }

         if (!PersistentSingleton<SaveSystem>.Instance.GetLastSave().RateGame) {
            Destroy(gameObject);
            return;
         }
      }

      private void OnEnable() {
         SceneManager.activeSceneChanged += OnActiveSceneChanged;
      }

      private void OnDisable() {
         SceneManager.activeSceneChanged -= OnActiveSceneChanged;
      }

      private void OnActiveSceneChanged(Scene prevScene, Scene nextScene) {
         if (String.Equals(nextScene.name, "Location")) {
            CheckRateConditions();
         }
      }

      private void CheckRateConditions() {
         // Checked again on each Location load because RateGameScreen.RateSuccess clears this flag
         // while the observer keeps running.
         if (!PersistentSingleton<SaveSystem>.Instance.GetLastSave().RateGame) {
            return;
         }
         string firstStartTimeStr = ObscuredPrefs.GetString(PrefNames.FirstStartTime, string.Empty);
         DateTime firstStartTime;
         // An unreadable value falls back to now, so elapsed time is zero and only the crowns
         // condition can pass.
         if (!DateTime.TryParse(firstStartTimeStr, out firstStartTime)) {
            firstStartTime = DateTime.UtcNow;
         }
         // The times are written in UTC and read back as local time.
         firstStartTime = firstStartTime.ToUniversalTime();

         string lastRateView = ObscuredPrefs.GetString(PrefNames.LastRatePopupView, string.Empty);
         if (string.IsNullOrEmpty(lastRateView)) {
            // With FirstTimeRateHours at 24, a player who started 30 hours ago gets the popup
            // whatever the crowns total.
            if ((DateTime.UtcNow - firstStartTime).TotalHours >= Settings.FirstTimeRateHours ||
                PersistentSingleton<ScoreSystem>.Instance.AllCrowns >= Settings.FirstTimeRatePrestige) {
               StartCoroutine(LoadRatePopup());
            }
         }
         else {
            DateTime lastViewTime;
            if (!DateTime.TryParse(lastRateView, out lastViewTime)) {
               lastViewTime = DateTime.UtcNow;
            }
            lastViewTime = lastViewTime.ToUniversalTime();
            if ((DateTime.UtcNow - lastViewTime).TotalHours >= Settings.RateIntervalHours) {
               StartCoroutine(LoadRatePopup());
            }
         }
      }

      public void ShowPopup() {
         StartCoroutine(LoadRatePopup());
      }
      
      private IEnumerator LoadRatePopup() {
         yield return new WaitForEndOfFrame();
         // The view time is stamped before the bundle loads, so the interval is counted from this
         // request.
         ObscuredPrefs.SetString(PrefNames.LastRatePopupView, DateTime.UtcNow.ToString("O"));

         // The bundle is loaded from StreamingAssets on the first call only and reused by later
         // popups.
         if (RateBundle == null) {
            string bundlePath = Path.Combine(Application.streamingAssetsPath, "ratepopup");
            AssetBundleCreateRequest loader = AssetBundle.LoadFromFileAsync(bundlePath);
            yield return loader;
            RateBundle = loader.assetBundle;
         }

         string prefabPath = "Assets/Prefabs/UI/RatePopup.prefab";
         AssetBundleRequest loading = RateBundle.LoadAssetAsync<GameObject>(prefabPath);
         yield return loading;

         GameObject prefab = loading.asset as GameObject;
         GameObject canvas = GameObject.FindGameObjectWithTag(CanvasTag);
         GameObject go = Instantiate(prefab);
         go.transform.SetParent(canvas.transform);
         go.transform.localPosition = Vector3.zero;
         go.transform.localRotation = Quaternion.identity;
         go.transform.localScale = Vector3.one;
         RectTransform rect = go.GetComponent<RectTransform>();
         rect.sizeDelta = Vector2.zero;
         // Left inactive; MainUiSystem receives it through AddPopupAsLast.
         go.gameObject.SetActive(false);
         PersistentSingleton<MainUiSystem>.Instance.AddPopupAsLast(Enums.Popups.Tutorial, true, rect);
      }
   }
}
