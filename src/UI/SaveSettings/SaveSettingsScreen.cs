/*
 * Handlers for the manual cloud save and load buttons. Each needs a Facebook login, shows a
 * spinner while the online save loads, and hides it on success or failure; a failure shows the
 * cloud error popup. Save writes straight to the cloud unless the online save came from another
 * device, in which case the sync popup must be confirmed first. Load always goes through the sync
 * popup and, on confirm, resets the game with the online save.
 */
using Cloud;
using CodeStage.AntiCheat.ObscuredTypes;
using Saves;
using Sound;
using UnityEngine;
using Utils;

namespace UI.SaveSettings
{
    public class SaveSettingsScreen : MonoBehaviour
    {
        public void SaveButton()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            if (!Facebook.Unity.FB.IsLoggedIn)
            {
                PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudNeedFacebook);
                return;
            }
                
            PersistentSingleton<MainUiSystem>.Instance.ShowSpinner();
            
            CloudService.LoadOnlineSave()
                .Then(pair =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    var onlineSave = pair.Key;
                    var otherDevice = pair.Value;
                    // A save made on another device would be overwritten, so the user is asked to
                    // confirm in the sync popup first.
                    if (otherDevice)
                    {
                        PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.SaveSync, false, null, () =>
                        {
                            SaveSyncPopup.Instance.SetOnlineSave(onlineSave);
                            SaveSyncPopup.Instance.SetTitle(SaveSyncPopup.TitleType.Save);
                            // The method group is assigned, so confirming runs the same save and
                            // "saved" popup as the direct path.
                            SaveSyncPopup.Instance.OnClickYes = SaveToCloud;
                        });
                    }
                    else
                    {
                        SaveToCloud();
                    }
                })
                .Catch(exception =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudError);
                });
        }

        /// <summary>
        /// Pushes the current state to the cloud, then queues the CloudSaved notice.
        /// </summary>
        private void SaveToCloud()
        {
            PersistentSingleton<SaveSystem>.Instance.SaveOnlyToCloud(true);
            PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudSaved);
        }

        public void LoadButton()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            if (!Facebook.Unity.FB.IsLoggedIn)
            {
                PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudNeedFacebook);
                return;
            }
            
            PersistentSingleton<MainUiSystem>.Instance.ShowSpinner();
            
            CloudService.LoadOnlineSave()
                .Then(pair =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    var onlineSave = pair.Key;
                    var otherDevice = pair.Value;
                    // Only the load path checks for a missing online save, and it treats null as
                    // an error.
                    if (onlineSave == null)
                    {
                        PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudError);
                        return;
                    }
                    
                    PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.SaveSync, false, null, () =>
                    {
                        // Records which cloud save was last offered, as id_gems_prestige; for
                        // example gems 1500 and prestige 2.5 give "<id>_1500_2.50". It is written
                        // when the popup opens, before the user confirms.
                        var prefValue = $"{onlineSave.DeviceId}_{onlineSave.Gems:F0}_{onlineSave.Prestige:F2}";
                        ObscuredPrefs.SetString(PrefNames.LastCloudSaveData, prefValue);
                            
                        SaveSyncPopup.Instance.SetOnlineSave(onlineSave);
                        // The header reads "detected" for a save from another device and plain
                        // "load" otherwise.
                        SaveSyncPopup.Instance.SetTitle(otherDevice ? SaveSyncPopup.TitleType.Detected : SaveSyncPopup.TitleType.Load);
                        // The lambda captures this onlineSave, so confirming resets the game with
                        // the save shown in the popup.
                        SaveSyncPopup.Instance.OnClickYes = () => 
                            PersistentSingleton<DataShareSystem>.Instance.ResetGameWithSave(onlineSave);
                    });
                })
                .Catch(exception =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudError);
                });
        }
    }
}
