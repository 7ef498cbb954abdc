/*
 * Singleton popup that shows the local last save and an online save side by side. Its two headers
 * are chosen per context, and the caller supplies a confirm callback. Callers fill the panels
 * through SetOnlineSave, and the panels also refresh whenever a HaveOnlineSavesEvent arrives while
 * the popup is enabled. Yes closes the popup and then runs the callback; No only closes it.
 */
using System;
using Events;
using Gamelogic.Extensions;
using I2.Loc;
using Saves;
using UnityEngine;
using Utils;

namespace UI.SaveSettings
{
    public class SaveSyncPopup : Singleton<SaveSyncPopup>
    {
        /// <summary>
        /// Picks a header pair in SetTitle. Declaration order matches the term suffixes 1 to 4.
        /// </summary>
        [Serializable]
        public enum TitleType
        {
            AutosaveToggle,
            Detected,
            Save,
            Load
        }

        [Header("Links")]
        public SaveInfoPanel CurrentSavePanel;
        public SaveInfoPanel CloudSavePanel;

        public UnityEngine.UI.Text Header1;
        public UnityEngine.UI.Text Header2;

        /// <summary>
        /// Localization terms in pairs: Header_1_n goes to Header1 and Header_2_n goes to Header2
        /// for the nth TitleType.
        /// </summary>
        [Space]
        [TermsPopup]
        public string Header_1_1;
        [TermsPopup]
        public string Header_2_1;
        [TermsPopup]
        public string Header_1_2;
        [TermsPopup]
        public string Header_2_2;
        [TermsPopup]
        public string Header_1_3;
        [TermsPopup]
        public string Header_2_3;
        [TermsPopup]
        public string Header_1_4;
        [TermsPopup]
        public string Header_2_4;

        /// <summary>
        /// Set by the caller each time the popup opens. It is never cleared, so it keeps the last
        /// action until it is replaced.
        /// </summary>
        public Action OnClickYes;

        private EventManager _eventManager;
        
        private void Awake()
        {
            // The first instance stays registered, and later ones do not replace it.
            if (instance == null)
            {
                instance = this;
            }
        }
        
        private void OnEnable()
        {
            // Listening only while enabled means the event refreshes the panels of an active
            // popup, and OnDisable undoes it with the same manager.
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<HaveOnlineSavesEvent>(OnSaveDiff);
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<HaveOnlineSavesEvent>(OnSaveDiff);
        }
        
        public void OnSaveDiff(HaveOnlineSavesEvent e)
        {
            // The local side always comes from the save system's last save, not from the event.
            CurrentSavePanel.SetValue(PersistentSingleton<SaveSystem>.Instance.GetLastSave());
            CloudSavePanel.SetValue(e.Save);
            
            CurrentSavePanel.gameObject.SetActive(true);
            CloudSavePanel.gameObject.SetActive(true);
        }

        public void SetOnlineSave(OnlineSaveData saveData)
        {
            CurrentSavePanel.SetValue(PersistentSingleton<SaveSystem>.Instance.GetLastSave());
            CloudSavePanel.SetValue(saveData);
            
            CurrentSavePanel.gameObject.SetActive(true);
            CloudSavePanel.gameObject.SetActive(true);
        }

        public void SetTitle(TitleType titleType)
        {
            // An enum value outside the four cases leaves both headers unchanged.
            switch (titleType)
            {
                case TitleType.AutosaveToggle:
                    Header1.text = ScriptLocalization.Get(Header_1_1);
                    Header2.text = ScriptLocalization.Get(Header_2_1);
                    break;
                case TitleType.Detected:
                    Header1.text = ScriptLocalization.Get(Header_1_2);
                    Header2.text = ScriptLocalization.Get(Header_2_2);
                    break;
                case TitleType.Save:
                    Header1.text = ScriptLocalization.Get(Header_1_3);
                    Header2.text = ScriptLocalization.Get(Header_2_3);
                    break;
                case TitleType.Load:
                    Header1.text = ScriptLocalization.Get(Header_1_4);
                    Header2.text = ScriptLocalization.Get(Header_2_4);
                    break;
            }
        }

        public void YesClick()
        {
            PersistentSingleton<Sound.SoundSystem>.Instance.PlayClickSound();
            // The popup is hidden before the callback runs, so any popup the callback adds is
            // queued after this one has closed.
            PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();

            OnClickYes?.Invoke();
        }

        public void NoClick()
        {
            PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();
        }
    }
}
