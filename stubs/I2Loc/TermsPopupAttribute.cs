// Stand-in for I2 Localization's [TermsPopup] attribute: it only marks a term field for the inspector.
using System;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>Marks a string field as holding a localization term; no effect here.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TermsPopupAttribute : PropertyAttribute
    {
        /// <summary>The optional filter names the term category the inspector popup would list.</summary>
        public TermsPopupAttribute(string filter = null)
        {
        }
    }
}
