/*
 * Connects the game's store to Unity IAP. Start registers every product from the default catalog
 * under its Google Play and Apple ids and initializes Unity Purchasing with this object as
 * listener. The initialization callbacks set or clear the controller and extension provider, and
 * GetProductById, BuyItem and RestorePurchases check both before doing anything. BuyItem raises a
 * start event and asks the store to buy. ProcessPurchase later checks the receipt locally and,
 * only if it is valid, raises a success event, sends analytics and shows the success popup. It
 * looks up the item in the list that Awake loads.
 */
using Events;
using GameAnalyticsSDK;
using Gamelogic.Extensions;
using Store;
using UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Utils;
using CodeStage.AntiCheat.ObscuredTypes;

public class IapManager : PersistentSingleton<IapManager>, IStoreListener
{
    /// <summary>
    /// Static, so the extra-product fetch runs at most once per process, even if initialization
    /// succeeds again.
    /// </summary>
    private static bool _metadataUpdated;
    /// <summary>
    /// Set in OnInitialized and nulled in OnInitializeFailed; IsInitialized needs both this and
    /// _extensions to be non-null.
    /// </summary>
    private IStoreController _controller;
    private IExtensionProvider _extensions;
    private StoreItemsList _itemsList;
    /// <summary>
    /// Kept after Start because OnInitialized passes its product set to FetchAdditionalProducts.
    /// </summary>
    private ConfigurationBuilder _builder;

    public override void Awake()
    {
        base.Awake();
        // ProcessPurchase uses this list to map a store product id back to a StoreItem.
        _itemsList = ResourceLoader.GetData<StoreItemsList>("Store/Items_All");
    }

    private void Start()
    {
        _builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        Debug.Log("Start IAP Init");
        var productCatalog = ProductCatalog.LoadDefaultCatalog();
        foreach (var product in productCatalog.allProducts)
        {
            var googleStoreId = product.GetStoreID(GooglePlay.Name);
            var appleStoreId = product.GetStoreID(AppleAppStore.Name);
            var ids = new IDs();
            // A store id is attached only when the catalog sets it for that store, so an empty id
            // is never registered.
            if (!string.IsNullOrEmpty(googleStoreId))
            {
                ids.Add(googleStoreId, GooglePlay.Name);
            }

            if (!string.IsNullOrEmpty(appleStoreId))
            {
                ids.Add(appleStoreId, AppleAppStore.Name);
            }

            _builder.AddProduct(product.id, product.type, ids);
        }

        // Initialization is asynchronous; until a callback arrives, every public method acts as if
        // the manager is not initialized.
        UnityPurchasing.Initialize(this, _builder);
    }

    public Product GetProductById(string itemId)
    {
        if (!IsInitialized())
        {
            return null;
        }

        return _controller.products.WithID(itemId);
    }

    public void BuyItem(string itemId)
    {
        if (!IsInitialized())
        {
            Debug.LogErrorFormat("BuyProduct '{0}' FAIL. Not initialized.", itemId);
            return;
        }

        var product1 = _controller.products.WithID(itemId);
        // The start event fires before InitiatePurchase; the outcome arrives later through
        // ProcessPurchase or OnPurchaseFailed.
        if (product1 != null && product1.availableToPurchase)
        {
            Debug.LogFormat("BuyProduct asychronously: '{0}'", itemId);
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new PurchaseStartEvent(itemId));
            _controller.InitiatePurchase(product1);
        }
        else
        {
            Debug.LogErrorFormat("BuyProduct '{0}': FAIL. Is not found or is not available for purchase", itemId);
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.LogErrorFormat("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Only the iPhone player restores, and its callback only logs the result.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            var apple = _extensions.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions(result => { Debug.LogFormat("RestorePurchases continuing: {0}.If no further messages, no purchases available to restore.", result); });
        }
        else
        {
            Debug.LogErrorFormat("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    private bool IsInitialized()
    {
        return _controller != null && _extensions != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
        _extensions = extensions;
        // Skipped in the editor; the flag is set as soon as the request is made, whether or not
        // the fetch succeeds.
        if (!Application.isEditor && !_metadataUpdated)
        {
            _controller.FetchAdditionalProducts(_builder.products, () => { Debug.Log("FetchAdditionalProducts success"); }, reason => { Debug.LogErrorFormat("FetchAdditionalProducts error. Reason: {0}", reason); });

            _metadataUpdated = true;
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        _controller = null;
        _extensions = null;
        Debug.LogErrorFormat("IAP Init Error: {0}", error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // The item is looked up before validation because both the failure analytics and the
        // success path need it.
        StoreItem item = _itemsList.GetBuyId(e.purchasedProduct.definition.id);
        bool validPurchase = true;

        // Validate throws IAPSecurityException for a receipt that fails the local check against
        // the tangle data and the app identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.LogFormat("productID: {0}", productReceipt.productID);
                Debug.LogFormat("purchaseDate: {0}", productReceipt.purchaseDate);
                Debug.LogFormat("transactionID: {0}", productReceipt.transactionID);
                GameAnalytics.NewDesignEvent($"store:validation_ok:{productReceipt.productID}");
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
            GameAnalytics.NewDesignEvent($"store:validation_fail:{item.SystemName}");
        }

        if (validPurchase)
        {
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new PurchaseSuccessEvent(item, e.purchasedProduct.transactionID));
            GameAnalytics.NewDesignEvent(AnalyticsNames.BuySuccess(item), 1f);
            // A NeedMoney popup is closed first, then the success popup is pushed to the front and
            // given the item once it is shown.
            if (MainUiSystem.Instance.CurrentPopup == Enums.Popups.NeedMoney)
            {
                MainUiSystem.Instance.HideCurrentPopup();
            }

            MainUiSystem.Instance.AddPopupAsFirst(Enums.Popups.PurchaseSuccess, false, null, () =>
            {
                Singleton<PurchaseSuccessPopup>.Instance.SetStoreItem(item);
            });
        }

        // Complete is returned for valid and invalid receipts alike, so the store treats the
        // transaction as finished either way.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        // Cancellation by the user is not logged.
        if (reason == PurchaseFailureReason.UserCancelled)
        {
            return;
        }
        
        Debug.LogErrorFormat("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.id, reason);
    }
}
