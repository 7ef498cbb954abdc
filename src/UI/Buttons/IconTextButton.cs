using UnityEngine;

namespace UI.Buttons
{
    /// <summary>
    /// Button made of an icon and a label; Text and Icon set them.
    /// </summary>
    public class IconTextButton : MonoBehaviour
    {
        [Header("Links")]
        public UnityEngine.UI.Text Label;
        public UnityEngine.UI.Image IconImage;

        public string Text
        {
            get { return Label.text; }
            set { Label.text = value; }
        }

        public Sprite Icon
        {
            get { return IconImage.sprite; }
            set { IconImage.sprite = value; }
        }
    }
}
