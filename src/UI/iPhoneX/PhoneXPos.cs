/*
 * Moves one RectTransform horizontally, with SetPhoneX using PhoneXPosX and SetNormal using
 * NormalPosX, while keeping its current Y.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXPos : PhoneXCustomizer
    {
        public RectTransform Target;
        public float NormalPosX;
        public float PhoneXPosX;

        public override void SetPhoneX()
        {
            Target.anchoredPosition = new Vector2(PhoneXPosX, Target.anchoredPosition.y);
        }

        public override void SetNormal()
        {
            Target.anchoredPosition = new Vector2(NormalPosX, Target.anchoredPosition.y);
        }
    }
}
