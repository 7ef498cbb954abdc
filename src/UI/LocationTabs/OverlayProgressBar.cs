/*
 * Extends ProgressBar so that, after the base per-frame update, it shows the hammer icon at level
 * 0 and the upgrade icon at any higher level.
 */
using Enums;
using Locations;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class OverlayProgressBar : ProgressBar
    {
        public Image HummerIcon;
        public Image UpgradeIcon;

        protected override void Update()
        {
            base.Update();
            if (_building != null)
            {
                HummerIcon.gameObject.SetActive(_building.UpgradeComponent.Level == 0);
                UpgradeIcon.gameObject.SetActive(_building.UpgradeComponent.Level > 0);
            }
        }
    }
}
