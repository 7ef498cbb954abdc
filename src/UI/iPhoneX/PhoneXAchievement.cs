/*
 * Switches an achievement row between two layouts. The title's right-edge inset and the button
 * width come from the inspector values below.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXAchievement : PhoneXCustomizer
    {
        [Header("Links")]
        public RectTransform Title;
        public RectTransform Button;

        [Header("Values")] 

        public float NormalTitle;
        public float PhoneXTitle;

        [Space] 
        public float NormalButtonWidth;
        public float PhoneXButtonWidth;

        public override void SetPhoneX()
        {
            // offsetMax.x is set to the negated value, so a PhoneXTitle of 40 puts the title's
            // right edge 40 units inside its anchor. The y offset is kept.
            Title.offsetMax = new Vector2(-PhoneXTitle, Title.offsetMax.y);
            Button.sizeDelta = new Vector2(PhoneXButtonWidth, Button.sizeDelta.y);
        }

        public override void SetNormal()
        {
            Title.offsetMax = new Vector2(-NormalTitle, Title.offsetMax.y);
            Button.sizeDelta = new Vector2(NormalButtonWidth, Button.sizeDelta.y);
        }
    }
}
