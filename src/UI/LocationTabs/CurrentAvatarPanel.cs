/*
 * Shows the player's avatar, loaded from the last save in Start and replaced by the icon of each
 * AvatarSelectEvent. FitToSize.Fit resizes the image after every change.
 */
using Events;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Saves;

namespace UI.LocationTabs
{
    public class CurrentAvatarPanel : MonoBehaviour
    {
        public Image Avatar;

        private FitToSize _fitToSize;
        private EventManager _eventManager;

        private void Awake()
        {
            // A FitToSize is added when the avatar object lacks one, so Start and the event
            // handler can always call Fit.
            _fitToSize = Avatar.gameObject.GetComponent<FitToSize>();
            if (_fitToSize == null)
                _fitToSize = Avatar.gameObject.AddComponent<FitToSize>();
        }

        private void Start()
        {
            var userInfo = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
            string userAvatar = userInfo.SelectedAvatar;

            Sprite sprite = ResourceLoader.GetAvatar(userAvatar, false);
            Avatar.sprite = sprite;

            _fitToSize.Fit();
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<AvatarSelectEvent>(OnAvatarSelected);
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<AvatarSelectEvent>(OnAvatarSelected);
        }

        private void OnAvatarSelected(AvatarSelectEvent e)
        {
            Avatar.sprite = e.AvatarData.Icon;
            _fitToSize.Fit();
        }
    }
}
