/*
 * Overlay bar for a building upgrade. Each frame it sizes the fill to the upgrade progress, places
 * a cut marker at Gems0Percent, colors the fill by which side of the marker the progress is on,
 * and writes the seconds left. With no upgrade running it shows a full bar and zero time. All
 * widths are fractions of the background rect's width. The cut marker is anchored and pivoted at
 * its left middle, so its x position is a distance from the bar's left edge.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class ProgressBar : BuildingOverlay
    {
        [Header("Links")]
        public RectTransform BackgroundImage;
        public RectTransform ProgressImage;
        public RectTransform CutImage;
        public Text TimeLeftLabel;
        public Text TimeLeftText;

        private Image _barImage;
        private Image _cutImage;

        private readonly Color _darkGreen = new Color(2 / 255f, 129 / 255f, 53 / 255f);
        private readonly Color _lightGreen = new Color(26 / 255f, 171 / 255f, 24 / 255f);

        #region public properties

        public bool ShowLabel
        {
            set { TimeLeftLabel.gameObject.SetActive(value); }
        }

        public bool ShowTimeLeftValue
        {
            set
            {
                TimeLeftText.gameObject.SetActive(value);
            }
        }

        #endregion

        private void Awake()
        {
            _barImage = ProgressImage.GetComponent<Image>();
            // CutImage is optional, and every use of it checks for null first.
            if (CutImage != null)
            {
                _cutImage = CutImage.GetComponent<Image>();
                _cutImage.color = _lightGreen;
                CutImage.anchorMin = new Vector2(0, 0.5f);
                CutImage.anchorMax = new Vector2(0, 0.5f);
                CutImage.pivot = new Vector2(0, 0.5f);
            }
        }

        protected virtual void Update()
        {
            if (_building == null)
            {
                return;
            }

            if (_building.UpgradeComponent.UpgradeInProgress)
            {
                SetPercent(_building.UpgradeComponent.ProgressPercent, _building.UpgradeComponent.Gems0Percent);
                if (TimeLeftText.enabled)
                {
                    // CeilToInt makes 0.2 seconds left show as 1 second rather than 0.
                    SetTimeLeft(Mathf.CeilToInt(_building.UpgradeComponent.TimeLeft));
                }
            }
            else
            {
                // A cut of 0 hides the marker and keeps the fill light green.
                SetPercent(100, 0);
                SetTimeLeft(0);
            }
        }

        public void SetPercent(float percent, float cutPercent)
        {
            float width = BackgroundImage.rect.width;
            // For example, a background width of 300 and a percent of 40 give a fill width of 120.
            float changeWidth = width * percent / 100;

            if (CutImage != null)
            {
                // The marker is hidden at or beyond either end of the bar.
                if (cutPercent <= 0 || cutPercent >= 100)
                {
                    CutImage.gameObject.SetActive(false);
                }
                else
                {
                    // For example, a width of 300 and a cutPercent of 25 put the marker at x 75.
                    CutImage.anchoredPosition = new Vector2(width * (cutPercent / 100), 0);
                    CutImage.gameObject.SetActive(true);
                }
            }

            if (_barImage)
            {
                // The fill is light green once progress reaches the cut and dark green before it.
                _barImage.color = percent >= cutPercent ? _lightGreen : _darkGreen;
            }

            ProgressImage.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, changeWidth);
        }

        public void SetTimeLeft(int seconds)
        {
            TimeLeftText.text = TimeHelper.FormatTime(seconds, false);
        }

        public void SetWidth(float width)
        {
            Transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }
}
