/*
 * Switches an improvement item between two layouts by insetting the title and description from the
 * right and setting the button width.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXImprovement : PhoneXCustomizer
    {
        [Header("Links")]
        public RectTransform TitleText;
        public RectTransform DescText;
        public RectTransform Button;

        [Header("Values")] 
        public float NormalTitleWidth;
        public float PhoneXTitleWidth;
        
        [Space] 
        public float NormalButtonWidth;
        public float PhoneXButtonWidth;

        public override void SetPhoneX()
        {
            // Both texts share one value, applied negated to offsetMax.x: a value of 60 gives -60,
            // a right edge 60 units inside the anchor. Heights and y offsets stay as they are.
            TitleText.offsetMax = new Vector2(-PhoneXTitleWidth, TitleText.offsetMax.y);
            DescText.offsetMax = new Vector2(-PhoneXTitleWidth, DescText.offsetMax.y);
            Button.sizeDelta = new Vector2(PhoneXButtonWidth, Button.sizeDelta.y);
        }

        public override void SetNormal()
        {
            TitleText.offsetMax = new Vector2(-NormalTitleWidth, TitleText.offsetMax.y);
            DescText.offsetMax = new Vector2(-NormalTitleWidth, DescText.offsetMax.y);
            Button.sizeDelta = new Vector2(NormalButtonWidth, Button.sizeDelta.y);
        }
    }
}
