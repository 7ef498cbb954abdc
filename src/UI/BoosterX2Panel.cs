using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The x2 booster gift: shows for how many hours it doubles the coins.
    /// </summary>
    public class BoosterX2Panel : MonoBehaviour
    {
        [Header("Links")]
        public Text HoursText;

        [TermsPopup]
        public string HoursTerm;

        /// <summary>
        /// Shown as the number followed by the localized hours word, e.g. "24 h".
        /// </summary>
        public void SetHours(int hours)
        {
            HoursText.text = string.Format("{0} {1}", hours, ScriptLocalization.Get(HoursTerm)).Trim();
        }
    }
}
