// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): the validator
// accepts only receipts the billing stand-in issued in this process for this app, and the
// obfuscated key classes (GooglePlayTangle, AppleTangle, generated per project by the IAP
// obfuscator) hold fixed bytes.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>A receipt that failed validation.</summary>
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>One purchase proved by a receipt.</summary>
    public interface IPurchaseReceipt
    {
        string transactionID { get; }

        string productID { get; }

        DateTime purchaseDate { get; }
    }

    /// <summary>Checks receipts against the app's bundle id.</summary>
    public class CrossPlatformValidator
    {
        private readonly string _appBundleId;

        /// <summary>The keys are kept for form's sake: the stand-in's receipts carry their own signature.</summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            _appBundleId = appBundleId;
        }

        /// <summary>The purchases in the receipt; throws IAPSecurityException for a receipt it does not accept.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject json = StandInBilling.Verify(unityIAPReceipt, _appBundleId);
            if (json == null)
            {
                throw new IAPSecurityException("The receipt was not issued by this store for this app.");
            }

            DateTime date;
            DateTime.TryParse(StandInBilling.Text(json, "PurchaseDate"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date);
            return new IPurchaseReceipt[]
            {
                new StandInPurchaseReceipt(StandInBilling.Text(json, "TransactionID"), StandInBilling.Text(json, "ProductID"), date)
            };
        }
    }

    internal sealed class StandInPurchaseReceipt : IPurchaseReceipt
    {
        internal StandInPurchaseReceipt(string transactionId, string productId, DateTime purchaseDate)
        {
            transactionID = transactionId;
            productID = productId;
            this.purchaseDate = purchaseDate;
        }

        public string transactionID { get; private set; }

        public string productID { get; private set; }

        public DateTime purchaseDate { get; private set; }
    }

    /// <summary>The obfuscated Google Play public key (fixed bytes here).</summary>
    public static class GooglePlayTangle
    {
        private static readonly byte[] _data = {0x53, 0x74, 0x61, 0x6e, 0x64, 0x2d, 0x69, 0x6e, 0x20, 0x47, 0x6f, 0x6f, 0x67, 0x6c, 0x65, 0x20, 0x50, 0x6c, 0x61, 0x79, 0x20, 0x6b, 0x65, 0x79};

        public static byte[] Data()
        {
            return (byte[]) _data.Clone();
        }
    }

    /// <summary>The obfuscated Apple root certificate (fixed bytes here).</summary>
    public static class AppleTangle
    {
        private static readonly byte[] _data = {0x53, 0x74, 0x61, 0x6e, 0x64, 0x2d, 0x69, 0x6e, 0x20, 0x41, 0x70, 0x70, 0x6c, 0x65, 0x20, 0x72, 0x6f, 0x6f, 0x74};

        public static byte[] Data()
        {
            return (byte[]) _data.Clone();
        }
    }
}
