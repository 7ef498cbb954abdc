/*
 * Keeps a stored autosave on/off flag and shows it by cross-fading two canvas groups. On enable it
 * reads the flag from obscured prefs and snaps the groups to match, with no animation. A click
 * that turns autosave off takes effect at once. Turning it on needs a Facebook login, then an
 * online save load. If that save came from another device, a sync popup must be confirmed first;
 * otherwise the flag is set and a cloud-only save runs at once. A load failure hides the spinner
 * and shows a cloud error popup.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Cloud;
using DG.Tweening;
using Facebook.Unity;
using Gamelogic.Extensions;
using JetBrains.Annotations;
using Lean;
using Saves;
using Sound;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace UI.SaveSettings
{
    public class AutosaveToggle : UIBehaviour, IPointerClickHandler
    {
        public CanvasGroup OnGroup;
        public CanvasGroup OffGroup;

        /// <summary>
        /// Handles to the fades now running, kept so the next toggle can stop them before it starts
        /// new fades on the same groups.
        /// </summary>
        private Tween _onTween;
        private Tween _offTween;

        public bool Enabled { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The flag defaults to off when nothing has been stored yet.
            var value = ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, false);
            // No animation here, so the groups snap to the stored state; SetValue also writes the
            // same value back to prefs.
            SetValue(value, false);
        }
        
        private void SetValue(bool value, bool withAnimation = true)
        {
            Enabled = value;
            // The flag is stored on every call, before any visuals change.
            ObscuredPrefs.SetBool(PrefNames.AutosaveEnabled, value);

            if (withAnimation)
            {
                // Killing unfinished fades stops an earlier fade from still driving a group's
                // alpha against the new one.
                if (_onTween != null && _onTween.IsPlaying())
                {
                    _onTween.Kill();
                }

                if (_offTween != null && _offTween.IsPlaying())
                {
                    _offTween.Kill();
                }

                if (value)
                {
                    _onTween = TweenHelper.FadeIn(OnGroup, 0.3f);
                    _offTween = TweenHelper.FadeOut(OffGroup, true, 0.3f);
                }
                else
                {
                    _onTween = TweenHelper.FadeOut(OnGroup, true, 0.3f);
                    _offTween = TweenHelper.FadeIn(OffGroup, 0.3f);
                }
            }
            else
            {
                // With value true, OnGroup gets alpha 1 and is active, and OffGroup gets alpha 0
                // and is inactive; with false it is the reverse.
                OnGroup.alpha = (value ? 1 : 0);
                OffGroup.alpha = (value ? 0 : 1);
                OnGroup.gameObject.SetActive(value);
                OffGroup.gameObject.SetActive(!value);
            }
        }

        public void OnPointerClick([NotNull] PointerEventData eventData)
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            // Turning off needs no login or cloud check.
            if (Enabled)
            {
                SetValue(false);
                return;
            }

            if (!FB.IsLoggedIn)
            {
                // Without a Facebook login the flag stays off and the login prompt popup is queued
                // first.
                PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudNeedFacebook);
                return;
            }
            
            // The spinner is hidden again in both the Then and the Catch branch.
            PersistentSingleton<MainUiSystem>.Instance.ShowSpinner();
            
            //Check save diff only when turn on autosave and have Facebook
            CloudService.LoadOnlineSave()
                .Then(pair =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    var saveData = pair.Key;
                    var otherDevice = pair.Value;
                    // For a save from another device, the flag is set only inside OnClickYes;
                    // choosing No leaves autosave off.
                    if (otherDevice)
                    {
                        // The callback configures the shared SaveSyncPopup instance once the popup
                        // is added, and sets the header and the confirm action for this case.
                        PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.SaveSync, false, null, () =>
                        {
                            SaveSyncPopup.Instance.SetOnlineSave(saveData);
                            SaveSyncPopup.Instance.SetTitle(SaveSyncPopup.TitleType.AutosaveToggle);
                            SaveSyncPopup.Instance.OnClickYes = () =>
                            {
                                SetValue(true);
                                PersistentSingleton<SaveSystem>.Instance.SaveOnlyToCloud(true);
                            };
                        });
                    }
                    else
                    {
                        // For a save from this device, the flag turns on at once and the current
                        // state is pushed to the cloud.
                        SetValue(true);
                        PersistentSingleton<SaveSystem>.Instance.SaveOnlyToCloud(true);
                    }
                })
                .Catch(exception =>
                {
                    PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
                    PersistentSingleton<MainUiSystem>.Instance.AddPopupAsFirst(Enums.Popups.CloudError);
                });
        }
    }
}
