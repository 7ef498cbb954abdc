/*
 * Serializable pair of an amount and a currency. Count is stored as a string and parsed with
 * int.Parse where it is compared, as in StoreItemsList. Clone returns a new Price with the same
 * two fields.
 */
using Enums;
using UnityEngine;

namespace Store
{
    [System.Serializable]
    public class Price
    {
        public string Count;
        public Currency Currency;

        public Price(string count, Currency currency)
        {
            Count = count;
            Currency = currency;
        }

        public Price Clone()
        {
            return new Price(Count, Currency);
        }
    }
}
