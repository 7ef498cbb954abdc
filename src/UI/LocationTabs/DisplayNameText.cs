/*
 * Shows the player's display name and lets it be edited with the on-screen keyboard. ChangeName
 * opens the keyboard with the current name, and Update polls it until it closes. The entered text
 * is then cleaned and broadcast as DisplayNameChanged, whose handler here writes it to the label.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Events;
using Crosstales.BWF;
using Crosstales.BWF.Model;
using Saves;
using Sound;

namespace UI.LocationTabs
{
    public class DisplayNameText : MonoBehaviour
    {

        private TouchScreenKeyboard _keyboard;
        private Text _text;
        private EventManager _eventManager;
        private OtherSettings _settings;

        [SerializeField]
        public string TestName;

        private void Awake()
        {
            _text = GetComponent<Text>();
            if (_settings == null)
            {
                _settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            }
        }

        private void OnEnable()
        {
            // Reads the saved name on each enable, so changes made while disabled still show.
            _text.text = PersistentSingleton<SaveSystem>.Instance.GetLastSave().PlayerDisplayName;
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<DisplayNameChanged>(OnDisplayNameChanged);
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<DisplayNameChanged>(OnDisplayNameChanged);
        }

        private void OnDisplayNameChanged(DisplayNameChanged e)
        {
            _text.text = e.NewName;
        }

        private void Update()
        {
            if (_keyboard != null)
            {
                // A cancelled keyboard reports done too.
                if (_keyboard.done && !_keyboard.wasCanceled)
                {
                    // The keyboard is dropped before any check, so each opening yields at most one
                    // result. A name left empty after removing emoji and trimming is ignored.
                    string newName = NumberFormat.RemoveEmoji(_keyboard.text).Trim();
                    _keyboard = null;
                    if (string.IsNullOrEmpty(newName))
                        return;

                    // Filtering runs only once the filter manager is ready; otherwise the name
                    // passes unfiltered.
                    if (BWFManager.isReady)
                    {
                        var manMask = ManagerMask.BadWord | ManagerMask.Domain | ManagerMask.Punctuation;
                        newName = BWFManager.ReplaceAll(newName, manMask, new string[0]);
                    }

                    // Truncation comes after filtering, so the limit applies to the final text;
                    // with a limit of 12, a 20-character name keeps its first 12.
                    if (newName.Length > _settings.DisplayNameMaxLength)
                    {
                        newName = newName.Substring(0, _settings.DisplayNameMaxLength);
                    }
                    PersistentSingleton<EventManager>.Instance.TriggerEvent(new DisplayNameChanged(newName));
                }
                else if (_keyboard.wasCanceled)
                {
                    _keyboard = null;
                }
            }
        }

        public void ChangeName()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            _keyboard = TouchScreenKeyboard.Open(_text.text, TouchScreenKeyboardType.Default, false, false, false);
        }
    }
}
