/*
 * Shows one quest in a list row. SetQuest stores the quest and writes its localized text and gem
 * reward, and the text is written again on re-enable and on every localization change. Each frame
 * the row recolors its mark, gem count and gem icon by whether the quest can be finished.
 * FinishQuest starts the gem pick-up animation from the row's own gem icon and then finishes the
 * quest.
 */
using Gamelogic.Extensions;
using Quests;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LocationTabs
{
    
    public class QuestRow : MonoBehaviour
    {
        [Header("Links")]
        public Image CanFinishMark;
        public Text QuestText;
        public Text GemsText;
        public Image GemImage;

        private AbstractQuest _quest;

        [Header("Colors")]
        public Color GreenColor = Color.green;
        public Color GrayColor = Color.gray;
        public Color GrayIconColor = Color.gray;

        /// <summary>
        /// A row enabled before SetQuest has no data to write yet. The subscription here is paired
        /// with the removal in OnDisable, so a hidden row does not rewrite its texts.
        /// </summary>
        private void OnEnable()
        {
            if (_quest != null)
            {
                UpdateData();
            }
            I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;
        }

        private void OnDisable()
        {
            I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalizeEvent;
        }

        private void OnLocalizeEvent()
        {
            if (_quest != null)
            {
                UpdateData();
            }
        }

        public void SetQuest(AbstractQuest quest)
        {
            _quest = quest;
            UpdateData();
        }

        /// <summary>
        /// CanFinish is polled every frame, so the colors follow quest progress without needing an
        /// event.
        /// </summary>
        private void Update()
        {
            if (_quest != null)
            {
                UpdateView();
            }
        }

        private void UpdateData()
        {
            QuestText.text = _quest.Data.LocalizedText;
            GemsText.text = _quest.Data.GemsReward.ToString();
        }

        private void UpdateView()
        {
            var canFinish = _quest.CanFinish;
            CanFinishMark.color = canFinish ? GreenColor : GrayColor;
            GemsText.color = canFinish ? Color.white : GrayColor;
            GemImage.color = canFinish ? Color.white : GrayIconColor;
        }

        public void FinishQuest()
        {
            // Precondition: SetQuest must have run first, because _quest is used here without a
            // null check. Nothing happens while the quest cannot be finished.
            if (_quest.CanFinish)
            {
                // Integer division: a reward of 12 passes 2 to the animation, and any reward below
                // 5 passes 0.
                int gemsChange = _quest.Data.GemsReward/5;
                Vector3 gemsIconPos = GemImage.transform.position;
                Vector2 gemsSize = GemImage.rectTransform.sizeDelta;
                Singleton<global::UI.LocationTabs.GemsPickAnimation>.Instance.StartAnimation(gemsChange, gemsIconPos, gemsSize);
                _quest.Finish();
            }
        }
    }
}
