using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UI.LocationTabs;
using UnityEngine;
using Utils;

namespace UI
{
    /// <summary>
    /// The share buttons of the city and of the tower's game over: the scene is shot without its
    /// UI and handed to the phone's share sheet, and a share that went out sets the flag that its
    /// share quest waits for.
    /// </summary>
    public class ShareSystem : MonoBehaviour
    {
        public void ShareCity()
        {
            var ui = LocationUiSystem.Instance;
            var tabs = LocationTabsSystem.Instance;
            StartCoroutine(Share(PrefNames.CityScreenShared, () =>
            {
                ui.PrepareToTowerScreenshoot();
                tabs.PrepareToTowerScreenshoot();
            }, () =>
            {
                ui.ReturnFromTowerScreenshoot();
                tabs.ReturnFromTowerScreenshoot();
            }));
        }

        public void ShareTower()
        {
            var play = TowerPlayUiSystem.Instance;
            var gameOver = TowerGameOverUiSystem.Instance;
            StartCoroutine(Share(PrefNames.TowerScreenShared, () =>
            {
                play.PrepareToTowerScreenshoot();
                gameOver.PrepareToTowerScreenshoot();
            }, () =>
            {
                play.ReturnFromTowerScreenshoot();
                gameOver.ReturnFromTowerScreenshoot();
            }));
        }

        /// <summary>
        /// The screenshot is taken at the end of the frame, once the hidden UI is gone from it.
        /// </summary>
        private IEnumerator Share(string sharedPref, Action prepare, Action back)
        {
            prepare();
            yield return new WaitForEndOfFrame();
            var screenshot = TweenHelper.TakeScreenshoot();
            back();

            new NativeShare().AddFile(screenshot).SetCallback((result, shareTarget) =>
            {
                if (result == NativeShare.ShareResult.Shared)
                {
                    ObscuredPrefs.SetBool(sharedPref, true);
                }
            }).Share();
        }
    }
}
