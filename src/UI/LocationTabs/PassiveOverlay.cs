/*
 * Overlay for a passive-income building that runs every frame. While time remains, it shows a
 * progress bar and a rounded-up seconds countdown. At zero it shows the pick prompt with a full
 * bar. PickCoins hands collection to the building's passive component.
 */
using I2.Loc;
using Locations;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.LocationTabs
{
    public class PassiveOverlay : BuildingOverlay
    {
        public Text SecondsLeftText;
        public Text PickText;
        public ProgressBar ProgressBar;
        [TermsPopup]
        public string SecTerm;

        void Awake()
        {
            // The overlay writes its own seconds text, so the bar's built-in label and time-left
            // text are turned off.
            ProgressBar.ShowLabel = false;
            ProgressBar.ShowTimeLeftValue = false;
        }

        void Update()
        {
            if( _building == null || _building.BonusType != Enums.BonusType.PassiveIncome )
                return;

            var passive = _building.PassiveComponent;
            float timeLeft = passive.TimeLeft;
            if( timeLeft > 0 )
            {
                PickText.gameObject.SetActive( false );
                SecondsLeftText.gameObject.SetActive( true );
                ProgressBar.SetPercent( passive.TimeLeftPercent, 0 );
                // CeilToInt makes a remaining 0.2 seconds show as 1 rather than 0.
                SecondsLeftText.text = string.Format( "{0} {1}", Mathf.CeilToInt( timeLeft ), ScriptLocalization.Get( SecTerm ) );
            }
            else
            {
                PickText.gameObject.SetActive( true );
                SecondsLeftText.gameObject.SetActive( false );
                ProgressBar.SetPercent( 100, 0 );
            }
        }

        public void PickCoins() {
            _building.PassiveComponent.PickCoins();
        }
    }
}
