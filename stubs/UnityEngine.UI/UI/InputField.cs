// Stand-in for UnityEngine.UI.InputField: holds the text it shows; there is no typing into it.
namespace UnityEngine.UI
{
    /// <summary>
    /// A text entry field; the code sets and reads its text.
    /// </summary>
    public class InputField : Selectable
    {
        [SerializeField]
        private string _text = string.Empty;

        /// <summary>null is kept as "".</summary>
        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }
    }
}
