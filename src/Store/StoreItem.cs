/*
 * Store product asset holding an icon and the Price list the player receives. SystemName is the id
 * used both for IapManager's product lookup and for StoreItemsList.GetBuyId. Product is looked up
 * again on every access.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Utils;

namespace Store
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "StoreItem", menuName = "Scriptable Objects/Store Item")]
    public class StoreItem : ScriptableObject
    {
        [HideInInspector]
        public string SystemName;
        
        public Sprite Icon;
        public Price[] UserReceive;

        public Product Product => PersistentSingleton<IapManager>.Instance.GetProductById(SystemName);
    }
}
