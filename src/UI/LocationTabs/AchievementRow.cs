/*
 * Draws one row of an achievement list. SetAchievement stores the achievement, and Update then
 * redraws the row every frame from its icon, title, progress, level stars and next reward. The
 * background alpha and the text colors switch between a ready look and a not-ready look. The claim
 * button is hidden once the last level is reached. ActivateAchievement plays a gems animation from
 * the reward icon and then completes the achievement.
 */
using Achievements;
using Enums;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class AchievementRow : MonoBehaviour
    {
        [Header("Links")]
        public Image Background;

        public Image Icon;
        public Text TitleText;
        public Text ProgressText;
        public StarsPanel Stars;
        public CurrencyGroup RewardText;
        public Button CompleteButton;
        public Text ButtonLabel;

        public Color TextDisabledColor = Color.gray;

        private AbstractAchievement _achievement;
        private Color _bgGoodColor;
        private Color _bgBadColor;
        private Color _textColor;

        private void Awake() {
            // Both colors keep the authored RGB and differ only in alpha, so a row that is not
            // ready has a fully transparent background.
            _bgGoodColor = _bgBadColor = Background.color;
            _bgGoodColor.a = 1;
            _bgBadColor.a = 0;
            _textColor = ButtonLabel.color;
        }

        private void Update() {
            if (_achievement != null)
            {
                UpdateView();
            }
        }

        private void UpdateView() {
            var isCompleted = _achievement.CanActivate;
            Icon.sprite = _achievement.Data.Icon;
            TitleText.text = _achievement.Data.DisplayName;
            ProgressText.text = _achievement.ProgressString;
            Stars.SetValue(_achievement.CurrentLevel);

            Background.color = isCompleted ? _bgGoodColor : _bgBadColor;
            ButtonLabel.color = isCompleted ? _textColor : TextDisabledColor;
            RewardText.Count.color = isCompleted ? _textColor : TextDisabledColor;

            // A CurrentLevel equal to LevelLimits.Length means no level is left, so the method
            // returns before reading GemsByLevel at that index.
            if (_achievement.CurrentLevel == _achievement.Data.LevelLimits.Length)
            {
                CompleteButton.gameObject.SetActive(false);
                return;
            }

            CompleteButton.gameObject.SetActive(true);
            // The reward shown is the one for the next level, indexed by CurrentLevel.
            var gems = _achievement.Data.GemsByLevel[_achievement.CurrentLevel];
            RewardText.SetValue(gems.ToString(), Currency.Gems);
            CompleteButton.interactable = isCompleted;
        }

        public void SetAchievement(AbstractAchievement achievement) {
            _achievement = achievement;
            UpdateView();
        }

        public void ActivateAchievement() {
            if (_achievement == null) {
                return;
            }

            // The reward is read before CompleteAchievement runs, while CurrentLevel still points
            // at the level being claimed.
            var gems = _achievement.Data.GemsByLevel[_achievement.CurrentLevel];

            var startPos = RewardText.Icon.transform.position;
            var startSize = RewardText.Icon.rectTransform.sizeDelta;
            
            // The animation receives the gem count divided by 5, starting from the reward icon's
            // world position and size.
            Gamelogic.Extensions.Singleton<GemsPickAnimation>.Instance.StartAnimation(gems/5, startPos, startSize);

            _achievement.CompleteAchievement();
        }
    }
}
