/*
 * Inspector-edited asset holding the Price of undo, continue and the two boosters, the number of
 * hours of passive income counted for the money rain, and a Formula for a wonder's gem price,
 * which defaults to "x".
 */
using UnityEngine;
using Utils;

namespace Store
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "ActionsCost", menuName = "Scriptable Objects/Actions cost")]
    public class ActionsCost : ScriptableObject
    {
        [Header("Game Actions")]
        public Price Undo;
        public Price Continue;
        
        [Header("Boosters")]
        public Price X2Booster;
        public Price MoneyRainBooster;
        
        [Header("Money Rain")]
        [Tooltip("N часов, за которые считать пассивный доход")]
        public int HoursCount;

        [Space]
        [Tooltip("Стоимость покупки чуда света за кристаллы")]
        public Formula WondersGemPrice = new Formula("x");
    }
}
