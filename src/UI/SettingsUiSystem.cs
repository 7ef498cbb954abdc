/*
 * Settings screen for sound and music on/off, with the language flag and the app version. Awake
 * loads both volumes from PlayerPrefs and applies them to SoundManager's global volumes and to the
 * button icons and texts. Each switch flips between zero and full volume, which is 1 for sound and
 * MusicPlayer.DefaultMusicVolume for music. It saves the new value, plays a click, and sends an
 * analytics design event. While enabled, a language change refreshes the button texts and the
 * flag.
 */
using EazyTools.SoundManager;
using GameAnalyticsSDK;
using I2.Loc;
using Lean;
using Sound;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class SettingsUiSystem : MonoBehaviour
    {
        [Header("Sprites")]
        public Sprite SoundOn;
        public Sprite SoundOff;
        public Sprite MusicOn;
        public Sprite MusicOff;

        [Header("Links")]
        public IconTextButton SoundBtn;
        public IconTextButton MusicBtn;
        public Image LanguageIcon;
        public Text VersionText;

        [TermsPopup]
        public string FlagTerm;

        /// <summary>
        /// Cached volumes; any value above zero counts as on.
        /// </summary>
        private float _musicVolume;
        private float _soundVolume;

        private void Awake()
        {
            // These defaults apply only when no value has been stored.
            SetMusicVolume(PlayerPrefs.GetFloat(PrefNames.MusicVolume, MusicPlayer.DefaultMusicVolume));
            SetSoundVolume(PlayerPrefs.GetFloat(PrefNames.SoundVolume, 1f));
        }

        private void OnEnable()
        {
            VersionText.text = Application.version;
            // The flag sprite is looked up by the translated value of FlagTerm, so each language
            // picks its flag through its own translation.
            LanguageIcon.sprite = ResourceLoader.GetFlag(ScriptLocalization.Get(FlagTerm));

            LocalizationManager.OnLocalizeEvent += OnLocalize;
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        private void OnLocalize()
        {
            // Re-reads the translated labels after a language change, using the cached volumes to
            // pick on or off.
            SoundBtn.Text = _soundVolume > 0 ? ScriptLocalization.SettingsScreen.sound_on : ScriptLocalization.SettingsScreen.sound_off;
            MusicBtn.Text = _musicVolume > 0 ? ScriptLocalization.SettingsScreen.music_on : ScriptLocalization.SettingsScreen.music_off;
            LanguageIcon.sprite = ResourceLoader.GetFlag(ScriptLocalization.Get(FlagTerm));
        }

        public void SwitchSound()
        {
            // Any positive volume switches to 0, and 0 switches to 1, so a stored 0.5 turns off on
            // the next press.
            SetSoundVolume(_soundVolume > 0 ? 0 : 1);
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            // The event name and value reflect the new state, after the switch.
            GameAnalytics.NewDesignEvent(_soundVolume > 0 ? AnalyticsNames.SoundOn : AnalyticsNames.SoundOff, _soundVolume);
        }
        
        public void SwitchMusic()
        {
            SetMusicVolume(_musicVolume > 0 ? 0 : MusicPlayer.DefaultMusicVolume);
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            GameAnalytics.NewDesignEvent(_musicVolume > 0 ? AnalyticsNames.MusicOn : AnalyticsNames.MusicOff, _musicVolume);
        }

        private void SetSoundVolume(float volume)
        {
            _soundVolume = volume;
            // The general and UI sound volumes share one setting.
            SoundManager.globalSoundsVolume = _soundVolume;
            SoundManager.globalUISoundsVolume = _soundVolume;
            PlayerPrefs.SetFloat(PrefNames.SoundVolume, volume);
            SoundBtn.Icon = volume > 0 ? SoundOn : SoundOff;
            SoundBtn.Text = volume > 0 ? ScriptLocalization.SettingsScreen.sound_on : ScriptLocalization.SettingsScreen.sound_off;
        }

        private void SetMusicVolume(float volume)
        {
            _musicVolume = volume;
            SoundManager.globalMusicVolume = _musicVolume;
            PlayerPrefs.SetFloat(PrefNames.MusicVolume, volume);
            MusicBtn.Icon = volume > 0 ? MusicOn : MusicOff;
            MusicBtn.Text = volume > 0 ? ScriptLocalization.SettingsScreen.music_on : ScriptLocalization.SettingsScreen.music_off;

            // At zero the music is paused rather than only muted; any positive volume resumes it.
            if (volume > 0)
            {
                PersistentSingleton<MusicPlayer>.Instance.ResumeMusic();
            }
            else
            {
                PersistentSingleton<MusicPlayer>.Instance.PauseMusic();
            }
        }
    }
}
