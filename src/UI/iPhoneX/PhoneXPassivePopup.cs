/*
 * Repositions and resizes a popup's parts between two layouts. SetPhoneX writes each PhoneX* value
 * onto ten RectTransform properties, and SetNormal writes the matching Normal* value onto the same
 * ten. Only the X of anchoredPosition or the width of sizeDelta changes, and every Y is kept.
 * Because both methods touch exactly the same properties, either call fully replaces the other's
 * layout, in any order and any number of times.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXPassivePopup : PhoneXCustomizer
    {
        public RectTransform Guy;
        public RectTransform Title;
        public RectTransform Currency;
        public RectTransform BottomText;
        public RectTransform LeftBtn;
        public RectTransform RightBtn;

        /// <summary>
        /// Guy X offsets: the PhoneX value sits 75 units to the right of the normal -425.
        /// </summary>
        [Space]
        public float NormalGuyPosX = -425;
        public float PhoneXGuyPosX = -350;

        [Space]
        public float NormalTextPosX = 125;
        public float PhoneXTextPosX = 115;
        /// <summary>
        /// The PhoneX layout narrows the title by 120 (800 to 680) and shifts it 10 units left.
        /// </summary>
        public float NormalTextWidth = 800;
        public float PhoneXTextWidth = 680;

        [Space]
        public float NormalButtonWidth = 360;
        public float PhoneXButtonWidth = 320;

        [Space]
        public float NormalLeftButtonPosX = -95;
        public float PhoneXLeftButtonPosX = -65;

        [Space]
        public float NormalRightButtonPosX = 165;
        public float PhoneXRightButtonPosX = 135;

        /// <summary>
        /// These and the BottomText values below have no initializer, so they are 0 unless set in
        /// the Inspector. In that case either method moves the element to X 0 or gives BottomText
        /// zero width.
        /// </summary>
        [Space]
        public float NormalCurrencyPosition;
        public float PhoneXCurrecyPositiion;

        [Space]
        public float NormalBottomTextPosition;
        public float PhoneXBottomTextPosition;
        public float NormalBottomTextWidth;
        public float PhoneXBottomTextWidth;

        /// <summary>
        /// Each new Vector2 copies the current Y, so vertical placement and height set elsewhere
        /// survive the switch.
        /// </summary>
        public override void SetPhoneX ()
        {
            Guy.anchoredPosition = new Vector2(PhoneXGuyPosX, Guy.anchoredPosition.y);
            Title.sizeDelta = new Vector2(PhoneXTextWidth, Title.sizeDelta.y);
            Title.anchoredPosition = new Vector2(PhoneXTextPosX, Title.anchoredPosition.y);
            Currency.anchoredPosition = new Vector2(PhoneXCurrecyPositiion, Currency.anchoredPosition.y);

            LeftBtn.sizeDelta = new Vector2(PhoneXButtonWidth, LeftBtn.sizeDelta.y);
            RightBtn.sizeDelta = new Vector2(PhoneXButtonWidth, RightBtn.sizeDelta.y);

            LeftBtn.anchoredPosition = new Vector2(PhoneXLeftButtonPosX, LeftBtn.anchoredPosition.y);
            RightBtn.anchoredPosition = new Vector2(PhoneXRightButtonPosX, RightBtn.anchoredPosition.y);
            
            BottomText.anchoredPosition = new Vector2(PhoneXBottomTextPosition, BottomText.anchoredPosition.y);
            BottomText.sizeDelta = new Vector2(PhoneXBottomTextWidth, BottomText.sizeDelta.y);
        }

        public override void SetNormal ()
        {
            Guy.anchoredPosition = new Vector2(NormalGuyPosX, Guy.anchoredPosition.y);
            Title.sizeDelta = new Vector2(NormalTextWidth, Title.sizeDelta.y);
            Title.anchoredPosition = new Vector2(NormalTextPosX, Title.anchoredPosition.y);
            Currency.anchoredPosition = new Vector2(NormalCurrencyPosition, Currency.anchoredPosition.y);

            LeftBtn.sizeDelta = new Vector2(NormalButtonWidth, LeftBtn.sizeDelta.y);
            RightBtn.sizeDelta = new Vector2(NormalButtonWidth, RightBtn.sizeDelta.y);

            LeftBtn.anchoredPosition = new Vector2(NormalLeftButtonPosX, LeftBtn.anchoredPosition.y);
            RightBtn.anchoredPosition = new Vector2(NormalRightButtonPosX, RightBtn.anchoredPosition.y);
            
            BottomText.anchoredPosition = new Vector2(NormalBottomTextPosition, BottomText.anchoredPosition.y);
            BottomText.sizeDelta = new Vector2(NormalBottomTextWidth, BottomText.sizeDelta.y);
        }
    }
}
