/*
 * Moves a tutorial tooltip's character and text between two layouts, changing only X positions and
 * the text width and keeping their Y values.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXTutorialTooltip : PhoneXCustomizer
    {
        public RectTransform Guy;
        public RectTransform Text;

        const float NormalGuyPosX = -440;
        const float PhoneXGuyPosX = -370;

        /// <summary>
        /// Unlike the character, the text moves right in the PhoneX layout (82 to 95) while
        /// narrowing from 815 to 720.
        /// </summary>
        const float NormalTextPosX = 82;
        const float PhoneXTextPosX = 95;

        const float NormalTextWidth = 815;
        const float PhoneXTextWidth = 720;

        public override void SetPhoneX()
        {
            Guy.anchoredPosition = new Vector2(PhoneXGuyPosX, Guy.anchoredPosition.y);
            Text.sizeDelta = new Vector2(PhoneXTextWidth, Text.sizeDelta.y);
            Text.anchoredPosition = new Vector2(PhoneXTextPosX, Text.anchoredPosition.y);
        }

        public override void SetNormal()
        {
            Guy.anchoredPosition = new Vector2(NormalGuyPosX, Guy.anchoredPosition.y);
            Text.sizeDelta = new Vector2(NormalTextWidth, Text.sizeDelta.y);
            Text.anchoredPosition = new Vector2(NormalTextPosX, Text.anchoredPosition.y);
        }
    }
}
