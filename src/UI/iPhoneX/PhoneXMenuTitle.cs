/*
 * Changes a menu title's alignment and height on its own Text and RectTransform: lower-center at
 * 110 high, or middle-center at 160 high.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.iPhoneX
{
    public class PhoneXMenuTitle : PhoneXCustomizer
    {
        private Text _text;
        private RectTransform _rect;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            _text = GetComponent<Text>();
            _rect = GetComponent<RectTransform>();
        }

        public override void SetPhoneX()
        {
            // Fetches the components if they are missing, so the method works even when it is
            // called before Awake has run.
            if (_text == null || _rect == null)
                Init();
            
            _text.alignment = TextAnchor.LowerCenter;
            _rect.sizeDelta = new Vector2(_rect.sizeDelta.x,110);
        }

        public override void SetNormal()
        {
            if (_text == null || _rect == null)
                Init();
            
            _text.alignment = TextAnchor.MiddleCenter;
            _rect.sizeDelta = new Vector2(_rect.sizeDelta.x,160);
        }
    }
}
