/*
 * The novice variant of the specials popup. After the base setup, it sets the reward to ten raised
 * to the PrestigeForWondersUnlock setting. It writes that amount into each CityCoins entry of the
 * store item, so the label and those entries carry the same value.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Enums;
using Store;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Utils;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Math = System.Math;

namespace Assets.Scripts.UI.LocationTabs
{    
    public class SpecialNovicePopup : SpecialsPopup
    {
        public OtherSettings Settings;

        protected override void OnEnable()
        {
            base.OnEnable();
            // For example, a setting of 6 gives 1000000, which is written into the entries as
            // "1000000" through the F0 format.
            var count = Math.Pow(10, Settings.PrestigeForWondersUnlock);
            RewardCountText.text = "+" + NumberFormat.ToFormattedString(count, '.', 2);
            for (int i = 0; i < Item.UserReceive.Length; i++)
            {
                if (Item.UserReceive[i].Currency == Currency.CityCoins)
                {
                    Item.UserReceive[i].Count = count.ToString("F0");
                }
            }
        }
    }
}
