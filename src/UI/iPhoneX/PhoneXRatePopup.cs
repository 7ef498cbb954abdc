/*
 * Shifts a rate popup's character, text block and two buttons between a normal and a PhoneX
 * layout, changing only X positions and widths and keeping every Y. SetPhoneX and SetNormal write
 * the same eight properties, so each fully replaces the other.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXRatePopup : PhoneXCustomizer
    {
        public RectTransform Guy;
        public RectTransform Text;
        public RectTransform LeftButton;
        public RectTransform RightButton;

        /// <summary>
        /// These are consts, fixed at compile time and not editable per instance in the Inspector.
        /// They carry the same numbers as PhoneXPassivePopup's field defaults.
        /// </summary>
        const float NormalGuyPosX = -425;
        const float PhoneXGuyPosX = -350;

        const float NormalTextPosX = 125;
        const float PhoneXTextPosX = 115;

        const float NormalTextWidth = 800;
        const float PhoneXTextWidth = 680;

        const float NormalButtonWidth = 360;
        const float PhoneXButtonWidth = 320;

        /// <summary>
        /// In the PhoneX layout the buttons move 30 units toward each other (-95 to -65 and 165 to
        /// 135) and each narrows by 40. This shrinks the gap between their X offsets from 260 to
        /// 200.
        /// </summary>
        const float NormalLeftButtonPosX = -95;
        const float PhoneXLeftButtonPosX = -65;

        const float NormalRightButtonPosX = 165;
        const float PhoneXRightButtonPosX = 135;

        public override void SetPhoneX()
        {
            Guy.anchoredPosition = new Vector2(PhoneXGuyPosX, Guy.anchoredPosition.y);
            Text.sizeDelta = new Vector2(PhoneXTextWidth, Text.sizeDelta.y);
            Text.anchoredPosition = new Vector2(PhoneXTextPosX, Text.anchoredPosition.y);

            LeftButton.sizeDelta = new Vector2(PhoneXButtonWidth, LeftButton.sizeDelta.y);
            RightButton.sizeDelta = new Vector2(PhoneXButtonWidth, RightButton.sizeDelta.y);

            LeftButton.anchoredPosition = new Vector2(PhoneXLeftButtonPosX, LeftButton.anchoredPosition.y);
            RightButton.anchoredPosition = new Vector2(PhoneXRightButtonPosX, RightButton.anchoredPosition.y);
        }

        public override void SetNormal()
        {
            Guy.anchoredPosition = new Vector2(NormalGuyPosX, Guy.anchoredPosition.y);
            Text.sizeDelta = new Vector2(NormalTextWidth, Text.sizeDelta.y);
            Text.anchoredPosition = new Vector2(NormalTextPosX, Text.anchoredPosition.y);

            LeftButton.sizeDelta = new Vector2(NormalButtonWidth, LeftButton.sizeDelta.y);
            RightButton.sizeDelta = new Vector2(NormalButtonWidth, RightButton.sizeDelta.y);

            LeftButton.anchoredPosition = new Vector2(NormalLeftButtonPosX, LeftButton.anchoredPosition.y);
            RightButton.anchoredPosition = new Vector2(NormalRightButtonPosX, RightButton.anchoredPosition.y);
        }
    }
}
