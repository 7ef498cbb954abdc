/*
 * Switches a leaderboard row between two layouts. Each method sets the x position of six elements
 * (place, avatar, flag, name, score and crown). It then sets the widths of the place and score
 * texts and the right inset of the name, taking every value from the matching inspector field. Y
 * positions and heights stay as they are.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXLeaderboardRow : PhoneXCustomizer
    {
        [Header("Links")]
        public RectTransform PlaceText;
        public RectTransform AvatarImage;
        public RectTransform FlagImage;
        public RectTransform NameText;
        public RectTransform ScoreText;
        public RectTransform CrownIcon;

        [Header("Values")] 
        
        public float NormalPlacePos;
        public float NormalPlaceWidth;
        
        public float NormalAvatarPos;
        
        public float NormalFlagPos;

        public float NormalNamePos;
        public float NormalNameWidth;
        
        public float NormalScorePos;
        public float NormalScoreWidth;
        
        public float NormalCrownPos;
        
        [Space]
        public float PhoneXPlacePos;
        public float PhoneXPlaceWidth;

        public float PhoneXAvatarPos;
        
        public float PhoneXFlagPos;

        public float PhoneXNamePos;
        public float PhoneXNameWidth;

        public float PhoneXScorePos;
        public float PhoneXScoreWidth;

        public float PhoneXCrownPos;

        /// <summary>
        /// The name's anchoredPosition must be set before its offsetMax. Setting anchoredPosition
        /// shifts both edges, so doing it second would move the right edge away from the inset.
        /// </summary>
        public override void SetPhoneX()
        {
            PlaceText.anchoredPosition = new Vector2(PhoneXPlacePos, PlaceText.anchoredPosition.y);
            AvatarImage.anchoredPosition = new Vector2(PhoneXAvatarPos, AvatarImage.anchoredPosition.y);
            FlagImage.anchoredPosition = new Vector2(PhoneXFlagPos, FlagImage.anchoredPosition.y);
            NameText.anchoredPosition = new Vector2(PhoneXNamePos, NameText.anchoredPosition.y);
            ScoreText.anchoredPosition = new Vector2(PhoneXScorePos, ScoreText.anchoredPosition.y);
            CrownIcon.anchoredPosition = new Vector2(PhoneXCrownPos, CrownIcon.anchoredPosition.y);
            
            // PlaceText and ScoreText get their width through sizeDelta, keeping their height.
            PlaceText.sizeDelta = new Vector2(PhoneXPlaceWidth, PlaceText.sizeDelta.y);
            // The width field is negated into offsetMax.x and acts as a right inset: 150 gives
            // -150, a right edge 150 units inside the anchor. The left edge, set by offsetMin,
            // does not move.
            NameText.offsetMax = new Vector2(-PhoneXNameWidth, NameText.offsetMax.y);
            ScoreText.sizeDelta = new Vector2(PhoneXScoreWidth, ScoreText.sizeDelta.y);
        }

        public override void SetNormal()
        {
            PlaceText.anchoredPosition = new Vector2(NormalPlacePos, PlaceText.anchoredPosition.y);
            AvatarImage.anchoredPosition = new Vector2(NormalAvatarPos, AvatarImage.anchoredPosition.y);
            FlagImage.anchoredPosition = new Vector2(NormalFlagPos, FlagImage.anchoredPosition.y);
            NameText.anchoredPosition = new Vector2(NormalNamePos, NameText.anchoredPosition.y);
            ScoreText.anchoredPosition = new Vector2(NormalScorePos, ScoreText.anchoredPosition.y);
            CrownIcon.anchoredPosition = new Vector2(NormalCrownPos, CrownIcon.anchoredPosition.y);
            
            PlaceText.sizeDelta = new Vector2(NormalPlaceWidth, PlaceText.sizeDelta.y);
            // Same ordering rule as in SetPhoneX: the name's position is set before its right
            // inset.
            NameText.offsetMax = new Vector2(-NormalNameWidth, NameText.offsetMax.y);
            ScoreText.sizeDelta = new Vector2(NormalScoreWidth, ScoreText.sizeDelta.y);
        }
    }
}
