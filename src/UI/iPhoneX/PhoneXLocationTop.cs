/*
 * Switches the top bar of a location screen between two layouts. The coins and the 2x icon move
 * vertically, and the leaders and achievement buttons are resized and moved horizontally.
 */
using UnityEngine;

namespace UI.iPhoneX
{   
    public class PhoneXLocationTop : PhoneXCustomizer
    {
        [Header("Links")]
        public RectTransform LeadersBtn;
        public RectTransform AchievBtn;

        public RectTransform Coins;
        public RectTransform X2Icon;
        
        [Space]
        public float NormalCoinsY;
        
        [Space]
        public float NormalX2PosY;
        public float PhoneXx2PosY;

        [Header("Buttons")] 
        public float NormalBtnSize = 100;
        public float PhoneXBtnSize = 80;

        [Space]
        public float NormalLeadersX = -30;
        public float PhoneXLeadersX = -20;
        
        [Space] 
        public float NormalAchievX = -170;
        public float PhoneXAchievX = -100;
        

        public float PhoneXCoinsY = -35;                       

        public override void SetPhoneX()
        {
            Coins.anchoredPosition = new Vector2(Coins.anchoredPosition.x, PhoneXCoinsY);
            X2Icon.anchoredPosition = new Vector2(X2Icon.anchoredPosition.x, PhoneXx2PosY);
            
            // The buttons are made square: with the defaults, 80 by 80 here instead of 100 by 100.
            LeadersBtn.sizeDelta = new Vector2(PhoneXBtnSize, PhoneXBtnSize);
            AchievBtn.sizeDelta = new Vector2(PhoneXBtnSize, PhoneXBtnSize);
            
            // Only x moves. With the defaults, the leaders button goes from -30 to -20 and the
            // achievement button from -170 to -100.
            LeadersBtn.anchoredPosition = new Vector2(PhoneXLeadersX, LeadersBtn.anchoredPosition.y);
            AchievBtn.anchoredPosition = new Vector2(PhoneXAchievX, AchievBtn.anchoredPosition.y);

        }

        public override void SetNormal()
        {
            Coins.anchoredPosition = new Vector2(Coins.anchoredPosition.x, NormalCoinsY);
            X2Icon.anchoredPosition = new Vector2(X2Icon.anchoredPosition.x, NormalX2PosY);
            
            LeadersBtn.sizeDelta = new Vector2(NormalBtnSize, NormalBtnSize);
            AchievBtn.sizeDelta = new Vector2(NormalBtnSize, NormalBtnSize);
            
            LeadersBtn.anchoredPosition = new Vector2(NormalLeadersX, LeadersBtn.anchoredPosition.y);
            AchievBtn.anchoredPosition = new Vector2(NormalAchievX, AchievBtn.anchoredPosition.y);
        }
    }
}
