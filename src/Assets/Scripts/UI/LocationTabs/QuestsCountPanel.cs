/*
 * Shows a badge with the number of quests that are ready to finish. The number is read from the
 * quest system every frame, and the badge is hidden while it is zero.
 */
using Quests;
using UnityEngine;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{    
    public class QuestsCountPanel : MonoBehaviour
    {
        public GameObject CountPanel;
        public UnityEngine.UI.Text CountText;

        private QuestSystem _questSystem;
        
        private void Start()
        {
            _questSystem = PersistentSingleton<QuestSystem>.Instance;
        }

        private void Update()
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Stays idle when the singleton lookup in Start returned null.
            if (_questSystem == null)
            {
                return;
            }

            var count = _questSystem.GetCanFinishCount();
            CountPanel.SetActive(count > 0);
            // The text is written only while the badge is shown, so a hidden badge keeps its last
            // number.
            if (count > 0)
            {
                CountText.text = count.ToString();
            }
        }
    }
}
