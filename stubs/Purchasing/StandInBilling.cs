// Stand-in for the store's payment side of Unity IAP: the billing stand-in answers every purchase
// unpaid. Only a test's own call, StandInBilling.PayNextPurchase(), makes one purchase pay; no
// setting, date, environment variable or start option does. A paid purchase carries a receipt this
// stand-in issued: JSON with the product id, the transaction id and an HMAC-SHA256 signature made
// with a key that is random for each process, so only receipts issued in this process validate.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>The test switch of the billing stand-in. It is not a MonoBehaviour: no input reaches it.</summary>
    public static class StandInBilling
    {
        internal const string StoreName = "StandInBilling";

        private static readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
        private static readonly object _lock = new object();
        private static bool _armed;

        static StandInBilling()
        {
            EngineLoop.Resetting += () =>
            {
                lock (_lock)
                {
                    _armed = false;
                }
            };
        }

        /// <summary>For tests: the next purchase started (one only) is paid instead of declined.</summary>
        public static void PayNextPurchase()
        {
            lock (_lock)
            {
                _armed = true;
            }
        }

        /// <summary>True (once) when a test armed a purchase.</summary>
        internal static bool TakeArmedPurchase()
        {
            lock (_lock)
            {
                bool armed = _armed;
                _armed = false;
                return armed;
            }
        }

        internal static string IssueReceipt(string productId, string transactionId)
        {
            var receipt = new JObject
            {
                ["Store"] = StoreName,
                ["TransactionID"] = transactionId,
                ["ProductID"] = productId,
                ["PurchaseDate"] = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
                ["BundleID"] = Application.identifier
            };
            receipt["Signature"] = Sign(receipt);
            return receipt.ToString(Formatting.None);
        }

        /// <summary>The receipt's fields if it was issued in this process for this app; otherwise null.</summary>
        internal static JObject Verify(string receipt, string appBundleId)
        {
            if (string.IsNullOrEmpty(receipt))
            {
                return null;
            }

            JObject json;
            try
            {
                json = JsonConvert.DeserializeObject<JObject>(receipt, new JsonSerializerSettings {DateParseHandling = DateParseHandling.None});
            }
            catch (JsonException)
            {
                return null;
            }

            string signature = json == null ? null : Text(json, "Signature");
            if (signature == null || Text(json, "Store") != StoreName)
            {
                return null;
            }

            byte[] given;
            try
            {
                given = Convert.FromBase64String(signature);
            }
            catch (FormatException)
            {
                return null;
            }

            byte[] expected = Convert.FromBase64String(Sign(json));
            if (!CryptographicOperations.FixedTimeEquals(given, expected))
            {
                return null;
            }

            return Text(json, "BundleID") == appBundleId ? json : null;
        }

        private static string Sign(JObject receipt)
        {
            string text = string.Join("\n", Field(receipt, "Store"), Field(receipt, "TransactionID"), Field(receipt, "ProductID"),
                Field(receipt, "PurchaseDate"), Field(receipt, "BundleID"));
            using (var hmac = new HMACSHA256(_key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>A string field, escaped so that the signed fields cannot run into each other.</summary>
        private static string Field(JObject receipt, string name)
        {
            string text = Text(receipt, name);
            return text != null ? text.Replace("\\", "\\\\").Replace("\n", "\\n") : "\u0000";
        }

        /// <summary>A field's text when it is a JSON string, otherwise null.</summary>
        internal static string Text(JObject receipt, string name)
        {
            var value = receipt[name] as JValue;
            return value != null && value.Type == JTokenType.String ? (string) value : null;
        }
    }
}
