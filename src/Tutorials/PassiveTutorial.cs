/*
 * Shows its popup on Start and fills a tooltip from a localized term, replacing the placeholder
 * string with a supplied value.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorials
{
    public class PassiveTutorial : AbstractTutorial
    {
        public TutorialPopup Popup;
        public Text TooltipText;
        [TermsPopup]
        public string TooltipTerm;
        public string ReplaceStr = "%N%";

        public void SetValue(string value)
        {
            // For example, a term text "Gain %N% coins" with value "5" gives "Gain 5 coins".
            TooltipText.text = ScriptLocalization.Get(TooltipTerm).Replace(ReplaceStr, value);
        }

        protected override void Start()
        {
            base.Start();
            Popup.Show();
        }
    }
}
