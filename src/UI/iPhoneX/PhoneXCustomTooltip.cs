/*
 * Switches a tooltip between two layouts by moving the character image horizontally and by moving
 * and resizing the text. The defaults below apply unless the inspector overrides them.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXCustomTooltip : PhoneXCustomizer
    {
        [Header("Links")]
        public RectTransform Guy;
        public RectTransform Text;

        [Header("Guy")]
        public float NormalGuyPosX = -440;
        public float PhoneXGuyPosX = -370;
        
        [Header("Text")]
        public float NormalTextPosX = 82;
        public float PhoneXTextPosX = 95;
        
        public float NormalTextWidth = 815;
        public float PhoneXTextWidth = 720;
        
        
        public override void SetPhoneX()
        {
            // Only x and width change; y and height are copied from the current values. With the
            // defaults, the text goes from 815 wide at x 82 to 720 wide at x 95.
            Guy.anchoredPosition = new Vector2(PhoneXGuyPosX, Guy.anchoredPosition.y);
            Text.sizeDelta = new Vector2(PhoneXTextWidth, Text.sizeDelta.y);
            Text.anchoredPosition = new Vector2(PhoneXTextPosX,Text.anchoredPosition.y);
        }

        public override void SetNormal()
        {
            Guy.anchoredPosition = new Vector2(NormalGuyPosX, Guy.anchoredPosition.y);
            Text.sizeDelta = new Vector2(NormalTextWidth, Text.sizeDelta.y);
            Text.anchoredPosition = new Vector2(NormalTextPosX,Text.anchoredPosition.y);
        }
    }
}
