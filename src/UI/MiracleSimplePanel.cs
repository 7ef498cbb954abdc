/*
 * Fills a panel's icon, title and description from a WonderBuilding and refits the icon to its new
 * sprite; Awake registers only the first instance as the singleton.
 */
using Gamelogic.Extensions;
using Locations;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public  class MiracleSimplePanel : Singleton<MiracleSimplePanel>
    {
        public Image Icon;
        public Text Title;
        public Text Description;

        private WonderBuilding _building;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        public void SetBuilding(WonderBuilding building)
        {
            _building = building;
            Icon.sprite = building.Icon;
            Icon.GetComponent<Utils.FitToSize>().Fit();
            Title.text = building.DisplayName;
            Description.text = building.BonusDescription;
        }
    }
}
