/*
 * Popup buttons that play a click sound, store the autosave flag as on or off, and close the
 * current popup. Unlike AutosaveToggle, they only write the pref and start no login check or cloud
 * save.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Sound;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace UI.SaveSettings
{
    public class AutosaveTogglePopup : UIBehaviour
    {
        public void TurnOnAutoSave()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            SetValue(true);
        }

        public void TurnOffAutoSave()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            SetValue(false);
        }

        /// <summary>
        /// Only the stored flag changes; no toggle visuals are touched here.
        /// </summary>
        private void SetValue(bool value)
        {
            ObscuredPrefs.SetBool(PrefNames.AutosaveEnabled, value);
            PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();
        }
    }
}
