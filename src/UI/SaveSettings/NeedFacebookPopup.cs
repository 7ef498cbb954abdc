/*
 * Plays a click sound, starts a Facebook login through CloudService, and closes the current popup
 * straight after starting it.
 */
using Cloud;
using Sound;
using UnityEngine;
using Utils;

namespace UI.SaveSettings
{
    public class NeedFacebookPopup : MonoBehaviour
    {
        public void FacebookLogin()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            
            CloudService.FacebookLogin();
            PersistentSingleton<MainUiSystem>.Instance.HideCurrentPopup();
        }
    }
}
