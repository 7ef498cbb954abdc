/*
 * Fills one leaderboard row with place, name, score, avatar, flag and crown icon. It can take a
 * LeaderboardData record or separate values. A missing avatar or flag falls back to the default
 * sprite. Prestige scores show two decimals and are marked with the crown icon.
 */
using Cloud;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class LeaderboardRow : MonoBehaviour
    {
        [Header("Links")]
        public Text PlaceText;
        public Image AvatarImage;
        public Image FlagImage;
        public Text NameText;
        public Text ScoreText;
        public RectTransform CrownIcon;

        [Header("Defaults")]
        public Sprite DefaultAvatar;
        public Sprite DefaultFlag;

        [TermsPopup]
        public string NA;

        private FitToSize _avatarFit;

        #region Unity

        private void Awake()
        {
            _avatarFit = AvatarImage.GetComponent<FitToSize>();
        }

        #endregion

        public void SetRow(LeaderboardData data)
        {
            // A null record leaves the row as it was.
            if (data == null)
            {
                return;
            }

            // A place below 1 shows the localized NA term instead of a number, for example "3." or
            // the NA text.
            PlaceText.text = data.Place >= 1 ? string.Format("{0}.", data.Place) : ScriptLocalization.Get(NA);
            NameText.text = data.DisplayName;
            // Prestige keeps two decimals, for example 12.345 shows as 12.35. Other scores are
            // rounded to whole numbers.
            ScoreText.text = data.IsPrestige ? data.Score.ToString("F2") : data.Score.ToString("F0");

            var avatar = ResourceLoader.GetAvatar(data.Avatar, false);
            AvatarImage.sprite = avatar == null ? DefaultAvatar : avatar;
            // Fetched again here because SetRow can run before Awake on an inactive row.
            if (_avatarFit == null)
            {
                _avatarFit = AvatarImage.GetComponent<FitToSize>();
            }
            _avatarFit.Fit();

            var flag = ResourceLoader.GetFlag(data.Country);
            FlagImage.sprite = flag == null ? DefaultFlag : flag;

            CrownIcon.gameObject.SetActive(data.IsPrestige);
        }

        /// <summary>
        /// The caller formats the place text here, so no period or NA fallback is added.
        /// </summary>
        public void SetRow(string place, float score, string username, string avatar, string country, bool isPrestige)
        {
            PlaceText.text = place;
            NameText.text = username;
            ScoreText.text = isPrestige ? score.ToString("F2") : score.ToString("F0");

            var avatarSrite = ResourceLoader.GetAvatar(avatar, false);
            AvatarImage.sprite = avatarSrite == null ? DefaultAvatar : avatarSrite;
            if (_avatarFit == null)
            {
                _avatarFit = AvatarImage.GetComponent<FitToSize>();
            }
            _avatarFit.Fit();

            var flag = ResourceLoader.GetFlag(country);
            FlagImage.sprite = flag == null ? DefaultFlag : flag;

            CrownIcon.gameObject.SetActive(isPrestige);
        }
    }
}
