/*
 * Holds the store's purchasable items and finds one either by SystemName or by how well its
 * contents cover a missing amount of a currency.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Store
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "StoreItems", menuName = "Scriptable Objects/Store Items")]
    public class StoreItemsList : ScriptableObject
    {
        public StoreItem[] StoreItems;

        /// <summary>
        /// The shortfall is price.Count minus currentValue. Returns the item whose amount of
        /// price.Currency covers the shortfall with the smallest surplus. If none covers it,
        /// returns the item with the largest amount of that currency, or null if no item offers it.
        /// Example: need 100 and have 30, so the shortfall is 70. Offers of 50, 80 and 200 pick 80,
        /// with a surplus of 10. With a need of 300, the 200 item is returned.
        /// </summary>
        public StoreItem GetClosestToPrice(int currentValue, Price price)
        {
            
            int maxVal = 0;
            StoreItem maxItem = null;
            
            int minDelta = int.MaxValue;
            StoreItem closestItem = null;

            foreach (var storeItem in StoreItems)
            {
                var shortfall = int.Parse(price.Count) - currentValue;
                foreach (var receiveItem in storeItem.UserReceive)
                {
                    var receiveItemCount = int.Parse(receiveItem.Count);
                    if (price.Currency == receiveItem.Currency && receiveItemCount > maxVal)
                    {
                        maxVal = receiveItemCount;
                        maxItem = storeItem;
                    }
                    if (price.Currency != receiveItem.Currency 
                        || receiveItemCount < shortfall)
                    {
                        continue;
                    }
                    
                    var delta = receiveItemCount - shortfall;
                    // Using >= keeps the earlier item when two items have the same surplus.
                    if (delta >= minDelta) continue;
                    
                    closestItem = storeItem;
                    minDelta = delta;
                }
            }

            if (minDelta == int.MaxValue) return maxItem;
            return closestItem;
        }

        [CanBeNull] 
        public StoreItem GetBuyId(string id)
        {
            // Returns null when no item's SystemName matches id.
            var item = Array.Find(StoreItems, (storeItem) => { return storeItem.SystemName == id; });
            return item;
        }
    }
}
