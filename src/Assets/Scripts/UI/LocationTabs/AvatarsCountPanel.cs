/*
 * Shows a badge with how many avatars in the assigned full list are still flagged new to the user.
 * It recounts when enabled and then every three seconds from Update, and lets other code mark them
 * all seen or hide the badge.
 */
using Avatars;
using Events;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LocationTabs
{
    public class AvatarsCountPanel : MonoBehaviour
    {
        public GameObject Panel;
        public Text Count;
        public AvatarsFullList List;

        private float _updateTimer;
        private const float UpdateTime = 3f;

        /// <summary>
        /// Counts at once so the badge is correct as soon as it appears, then restarts the
        /// three-second countdown.
        /// </summary>
        private void OnEnable()
        {
            UpdateCount();
            _updateTimer = UpdateTime;
        }

        void Update()
        {
            _updateTimer -= Time.deltaTime;
            if (_updateTimer < 0)
            {
                _updateTimer = UpdateTime;
                UpdateCount();
            }
        }

         public void UpdateCount()
        {
            int count = 0;
            foreach (AvatarList avatarList in List.List)
            {
                foreach (AvatarData avatar in avatarList.Avatars.Array)
                {
                    if (avatar.NewToUser)
                    {
                        count++;
                    }
                }
            }
            // With zero new avatars the whole panel is hidden rather than showing "0".
            Panel.SetActive(count > 0);
            Count.text = count.ToString();
        }

        /// <summary>
        /// Only clears the flags; the badge keeps its old number until the next UpdateCount.
        /// </summary>
        public void SetAllSeen()
        {
            foreach (AvatarList avatarList in List.List)
            {
                foreach (AvatarData avatar in avatarList.Avatars.Array)
                {
                    if (avatar.NewToUser)
                    {
                        avatar.SetAsSeen();
                    }
                }
            }
        }

        public void HideCount()
        {
            Panel.SetActive(false);
        }
    }
}
