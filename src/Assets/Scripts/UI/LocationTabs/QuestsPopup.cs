/*
 * Fills the quests popup from the quest system's active quests when it is enabled, and again on
 * every QuestCompleteEvent. When no quest is active it shows the all-completed panel instead. The
 * rows are a fixed pool: the leading rows get one quest each and the surplus rows are hidden.
 * Quests beyond the pool size are not shown.
 */
using System.Collections.Generic;
using Enums;
using Events;
using Quests;
using UnityEngine;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{
    public class QuestsPopup : MonoBehaviour
    {
        public RectTransform AllCompletedPanel;
        public RectTransform QuestsPanel;
        public QuestRow[] QuestRows;

        private EventManager _eventManager;

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            // Paired with the removal in OnDisable, so a closed popup does not redraw on quest
            // completion.
            _eventManager.AddListener<QuestCompleteEvent>(OnQuestComplete);
            UpdateView();
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<QuestCompleteEvent>(OnQuestComplete);
        }

        private void OnQuestComplete(QuestCompleteEvent questCompleteEvent)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // The list is read again on every redraw and never cached, so completed quests drop
            // out as the quest system updates it.
            List<AbstractQuest> quests = PersistentSingleton<QuestSystem>.Instance.ActiveQuests;
            if (quests.Count == 0)
            {
                AllCompletedPanel.gameObject.SetActive(true);
                QuestsPanel.gameObject.SetActive(false);
            }
            else
            {
                AllCompletedPanel.gameObject.SetActive(false);
                QuestsPanel.gameObject.SetActive(true);
                // For example, 5 rows and 3 quests give max 3, so rows 0–2 show quests and rows
                // 3–4 are hidden. With 5 rows and 8 quests, all 5 rows are filled and 3 quests
                // stay unshown.
                int max = Mathf.Min(QuestRows.Length, quests.Count);
                for (int i = 0; i < max; i++)
                {
                    QuestRows[i].SetQuest(quests[i]);
                    QuestRows[i].gameObject.SetActive(true);
                }
                for (int i = max; i < QuestRows.Length; i++)
                {
                    QuestRows[i].gameObject.SetActive(false);
                }
            }
        }        
    }
}
