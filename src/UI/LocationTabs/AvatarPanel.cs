/*
 * Displays one avatar slide: the image, a black tint and question mark while a secret avatar is
 * locked, a lock badge while locked, and a new badge. SetInEditor fills a plain preview from the
 * icon, and UpdateSprite later switches the slide to its full state from the stored data.
 */
using Avatars;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class AvatarPanel : MonoBehaviour
    {
        public AvatarData AvatarData;
        [Space]
        public Image AvatarIcon;
        public Image LockIcon;
        public Image NewIcon;
        public Text QuestionIcon;

        public void SetAvatar(AvatarData avatarData)
        {
            AvatarData = avatarData;

            bool unlocked = avatarData.Unlocked;
            AvatarIcon.sprite = avatarData.Sprite;
            // Secret avatars stay black until unlocked; all others, locked or not, show in white.
            AvatarIcon.color = avatarData.IsSecret && !unlocked ? Color.black : Color.white;
            AvatarIcon.gameObject.GetComponent<FitToSize>().Fit();
            if (LockIcon != null)
            {
                LockIcon.gameObject.SetActive(!avatarData.Unlocked);
            }
            if (QuestionIcon != null)
            {
                QuestionIcon.gameObject.SetActive(avatarData.IsSecret && !unlocked);
            }
        }

        /// <summary>
        /// Shows the Icon sprite with the lock and question overlays hidden regardless of lock
        /// state; AvatarsPopup uses this when it first builds slides.
        /// </summary>
        public void SetInEditor(AvatarData avatarData)
        {
            AvatarData = avatarData;

            AvatarIcon.sprite = avatarData.Icon;
            AvatarIcon.color = Color.white;
            AvatarIcon.gameObject.GetComponent<FitToSize>().Fit();
            if (LockIcon != null)
            {
                LockIcon.gameObject.SetActive(false);
            }
            if (QuestionIcon != null)
            {
                QuestionIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reads the stored AvatarData, so SetAvatar or SetInEditor must run first. Unlike them it
        /// does not refit the image, and it is the only method that toggles NewIcon.
        /// </summary>
        public void UpdateSprite()
        {
            bool unlocked = AvatarData.Unlocked;
            AvatarIcon.sprite = AvatarData.Sprite;
            AvatarIcon.color = AvatarData.IsSecret && !unlocked ? Color.black : Color.white;
            if (LockIcon != null)
            {
                LockIcon.gameObject.SetActive(!unlocked);
            }
            if (NewIcon != null)
            {
                NewIcon.gameObject.SetActive(AvatarData.NewToUser);
            }
            if (QuestionIcon != null)
            {
                QuestionIcon.gameObject.SetActive(AvatarData.IsSecret && !unlocked);
            }
        }
    }
}
