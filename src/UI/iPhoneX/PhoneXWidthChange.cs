/*
 * Sets one RectTransform's width to NormalWidth or PhoneXWidth, depending on which override is
 * called, and leaves its height unchanged.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXWidthChange : PhoneXCustomizer
    {
        public RectTransform Target;
        public float NormalWidth;
        public float PhoneXWidth;

        public override void SetPhoneX()
        {
            Target.sizeDelta = new Vector2(PhoneXWidth, Target.sizeDelta.y);
        }

        public override void SetNormal()
        {
            Target.sizeDelta = new Vector2(NormalWidth, Target.sizeDelta.y);
        }
    }
}
