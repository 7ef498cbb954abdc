/*
 * Fills two currency displays from an online save record. Prestige is shown as crowns with two
 * decimals, so 3.14159 shows as "3.14", and gems are shown in default format.
 */
using Saves;
using UnityEngine.EventSystems;

namespace UI.SaveSettings
{
    public class SaveInfoPanel : UIBehaviour
    {
        public CurrencyGroup CrownsGroup;
        public CurrencyGroup GemsGroup;
        
        public void SetValue(OnlineSaveData saveData)
        {
            CrownsGroup.SetValue(saveData.Prestige.ToString("F2"), Enums.Currency.Crowns, true);
            GemsGroup.SetValue(saveData.Gems.ToString(), Enums.Currency.Gems, true);
        }
    }
}
