// Stand-in for UnityEngine.UI.Text: holds its string, font size and alignment; the preferred size
// is a plain estimate from the text's length and the font size (no font is loaded).
using System.Linq;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI label. No glyphs are measured: a character is taken as half the font size wide and a
    /// line as 1.15 times the font size high.
    /// </summary>
    public class Text : Graphic
    {
        private const float CharWidthPerSize = 0.5f;
        private const float LineHeightPerSize = 1.15f;

        [SerializeField]
        private string _text = string.Empty;

        [SerializeField]
        private int _fontSize = 14;

        [SerializeField]
        private TextAnchor _alignment = TextAnchor.UpperLeft;

        /// <summary>The string shown; null is kept as "", as Unity does.</summary>
        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public TextAnchor alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        /// <summary>The width of the longest line, unwrapped; 0 for no text.</summary>
        public virtual float preferredWidth
        {
            get { return Lines().Select(l => l.Length).DefaultIfEmpty(0).Max() * _fontSize * CharWidthPerSize; }
        }

        /// <summary>The height of all lines, unwrapped; 0 for no text.</summary>
        public virtual float preferredHeight
        {
            get { return Lines().Length * _fontSize * LineHeightPerSize; }
        }

        private string[] Lines()
        {
            return string.IsNullOrEmpty(_text) ? new string[0] : _text.Split('\n');
        }
    }
}
