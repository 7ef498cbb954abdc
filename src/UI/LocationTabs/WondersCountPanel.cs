using System.Collections.Generic;
using Locations;
using UnityEngine;
using Utils;

namespace UI.LocationTabs
{
    /// <summary>
    /// Counts the wonders that got a new card the player has not used yet.
    /// </summary>
    public class WondersCountPanel : MonoBehaviour
    {
        /// <summary>
        /// Wonders holding a card that came after the last time a card of that wonder was used.
        /// </summary>
        public static int GetNewWondersCount()
        {
            List<WonderBuilding> wonders = PersistentSingleton<BuildingsPool>.Instance.GetAllWonders();
            if (wonders == null)
            {
                return 0;
            }

            var count = 0;
            foreach (var wonder in wonders)
            {
                if (wonder != null && wonder.NewToUser && wonder.CanUpgrade)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
