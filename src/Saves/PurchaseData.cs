/*
 * Holds one donate entry's item name, count and transactions, as parsed from and written to
 * pipe-separated strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Saves
{
    [Serializable]
    public class PurchaseData
    {
        public string ItemName = string.Empty;

        public int Count = 0;

        public List<string> Transactions = new List<string>();
    }
}
