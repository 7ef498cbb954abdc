/*
 * Narrows a left and a right panel and pulls both toward X 0 for the PhoneX layout; SetNormal
 * restores their normal width and X. Both methods keep each panel's Y.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXWorkersPopup : PhoneXCustomizer
    {
        public RectTransform LeftPanel;
        public RectTransform RightPanel;

        /// <summary>
        /// The offsets mirror each other in sign (-40/40 and -10/10), so both panels move 30 units
        /// toward zero while each loses 20 units of width.
        /// </summary>
        const float NormalLeftX = -40;
        const float PhoneXLeftX = -10;

        const float NormalRightX = 40;
        const float PhoneXRightX = 10;

        const float NormalWidth = 470;
        const float PhoneXWidth = 450;

        public override void SetPhoneX ()
        {
            LeftPanel.sizeDelta = new Vector2 (PhoneXWidth, LeftPanel.sizeDelta.y);
            RightPanel.sizeDelta = new Vector2 (PhoneXWidth, RightPanel.sizeDelta.y);

            LeftPanel.anchoredPosition = new Vector2 (PhoneXLeftX, LeftPanel.anchoredPosition.y);
            RightPanel.anchoredPosition = new Vector2 (PhoneXRightX, RightPanel.anchoredPosition.y);
        }

        public override void SetNormal ()
        {
            LeftPanel.sizeDelta = new Vector2 (NormalWidth, LeftPanel.sizeDelta.y);
            RightPanel.sizeDelta = new Vector2 (NormalWidth, RightPanel.sizeDelta.y);

            LeftPanel.anchoredPosition = new Vector2 (NormalLeftX, LeftPanel.anchoredPosition.y);
            RightPanel.anchoredPosition = new Vector2 (NormalRightX, RightPanel.anchoredPosition.y);
        }
    }
}
