/*
 * Shows an improvement count badge, hiding it when the count is zero or less while still writing
 * the number.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.LocationTabs
{
    public class ImprovementsCountPanel : MonoBehaviour
    {
        public GameObject CountPanel;
        public Text CountText;

        public void SetCount(int count)
        {
            CountPanel.gameObject.SetActive(count > 0);
            CountText.text = count.ToString();
        }
    }
}
