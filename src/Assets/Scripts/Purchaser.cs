using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static so the store connection outlives this component and is shared by every Purchaser.
    /// Start only initializes when it is still unset.
    /// </summary>
    private static IStoreController m_StoreController; // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    // apple config
    private IAppleConfiguration m_AppleConfiguration;
    private ConfigurationBuilder m_ConfigurationBuilder;

    private Dictionary<string, Action<Product>> m_successActions = new Dictionary<string, Action<Product>>();
    private Dictionary<string, Action> m_failActions = new Dictionary<string, Action>();

    // Use this for initialization
    private void Start()
    {
        // If not already initialized then initialize
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    /// <summary>
    /// An exact, case-sensitive string match against one fixed product ID.
    /// </summary>
    public static bool IsVipSubscriptionIAP(string iapID)
    {
        return iapID == "com.drasatec.crashclub.vip";
    }

    public void InitializePurchasing()
    {
        // If already initialized then exit
        if (IsInitialized())
        {
            return;
        }

        // Set the IAP catalogue (defaults to the default/well-known catalogue)
        ProductCatalog theCatalogue = ProductCatalog.LoadDefaultCatalog();

        // Initialise the builder used to configure the store purchasing module
        StandardPurchasingModule IAPModule = StandardPurchasingModule.Instance();
        // Only affects the fake store used when no real store is present.
        IAPModule.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

        // Build the configuration builder with our IAP module
        ConfigurationBuilder IAPconfigurationBuilder = ConfigurationBuilder.Instance(IAPModule);

        // Use the product catalogue to setup the products.
        foreach (ProductCatalogItem catalogueProduct in theCatalogue.allProducts)
        {
            // Products without store-specific IDs are added under their catalogue ID alone.
            if (catalogueProduct.allStoreIDs.Count > 0)
            {
                var ids = new IDs();
                foreach (StoreID storeID in catalogueProduct.allStoreIDs)
                {
                    ids.Add(storeID.id, storeID.store);
                }
                IAPconfigurationBuilder.AddProduct(catalogueProduct.id, catalogueProduct.type, ids);
            }
            else
            {
                IAPconfigurationBuilder.AddProduct(catalogueProduct.id, catalogueProduct.type);
            }
        }
        m_ConfigurationBuilder = IAPconfigurationBuilder;
        // Captured before Initialize so the Apple configuration is available once set-up finishes.
        m_AppleConfiguration = IAPconfigurationBuilder.Configure<IAppleConfiguration>();

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, IAPconfigurationBuilder);
    }

    /// <summary>
    /// Requires a completed initialization, since m_StoreController is dereferenced directly.
    /// </summary>
    public string GetLocalisedPrice(string id)
    {
        return m_StoreController.products.WithID(id).metadata.localizedPriceString;
    }

    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Callbacks are kept per product ID, and a later call for the same product replaces the
    /// earlier callbacks. If purchasing is not initialized, fail runs immediately.
    /// </summary>
    public void BuyProductID(string productId, Action<Product> success, Action fail)
    {
        // If purchasing system has initialised
        if (IsInitialized())
        {
            // Look up the desired product using its ID from the controller's products collection
            Product product = m_StoreController.products.WithID(productId);

            // If the product is found in the store and available for purchase...
            if (product != null && product.availableToPurchase)
            {
                // Buy asynchronously, successes are checked via ProcessPurchase, failures through OnPurchaseFailed
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // Registered before InitiatePurchase so the callbacks exist when the store reports
                // back.
                if (m_successActions.ContainsKey(productId))
                {
                    m_successActions[productId] = success;
                }
                else
                {
                    m_successActions.Add(productId, success);
                }
                if (m_failActions.ContainsKey(productId))
                {
                    m_failActions[productId] = fail;
                }
                else
                {
                    m_failActions.Add(productId, fail);
                }

                // Start the purchase,
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                // ... report the product look-up failure situation
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            fail();
            // ... report the fact Purchasing has not succeeded initialising
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check InitializationFailureReason for reason.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // The VIP expiry is refreshed on every processed purchase, before the caller's success
        // callback runs.
        Bootstrap.Instance.PlayfabManager.UpdateVipExpiryDateFromReceipt();

        // The lookup uses definition.id, the same key BuyProductID stores under.
        if (m_successActions.ContainsKey(args.purchasedProduct.definition.id))
        {
            m_successActions[args.purchasedProduct.definition.id](args.purchasedProduct);
        }
        else
        {
            Debug.Log("IAP Process purchase was called not from a button");
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still
        // saving purchased products to the cloud, and when that save is delayed.
        return PurchaseProcessingResult.Complete;
    }

    public DateTime GetExpiryForVipFromReceipts()
    {
        DateTime retVal = new DateTime(0);

        return retVal;
    }

    private void OnAppReceiptRefreshSuccess( string receipt )
    {
        Bootstrap.Instance.PlayfabManager.UpdateVipExpiryDateFromReceipt();
    }

    private void OnAppReceiptRefreshFail()
    {
        // do nothing
    }

    /// <summary>
    /// Requires initialization and uses the Apple extension, so m_StoreExtensionProvider must
    /// already be set.
    /// </summary>
    public void RefreshReceipts()
    {
        m_StoreExtensionProvider.GetExtension<IAppleExtensions>().RefreshAppReceipt(OnAppReceiptRefreshSuccess, OnAppReceiptRefreshFail);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for reason. Consider sharing this reason with the user.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // Keyed by definition.id, matching BuyProductID, even though the log above prints
        // storeSpecificId.
        if (m_failActions.ContainsKey(product.definition.id))
        {
            m_failActions[product.definition.id]();
        }
        else
        {
            Debug.Log("IAP Process purchase was called not from a button");
        }
    }

    /// <summary>
    /// Only required for iOS because they want you to be able to restore previous purchases
    /// </summary>
    public void RestorePurchases()
    {
        // Fetch the Apple store-specific subsystem.
        var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
        // Begin the asynchronous process of restoring purchases. Expect a confirmation response in
        // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
        apple.RestoreTransactions((bool result) =>
        {
            // True means only that the restore process finished. Restored products arrive through
            // ProcessPurchase.
            if (result)
            {
                // This does not mean anything was restored,
                // merely that the restoration process succeeded.
                Debug.Log("Started Transaction Restore");
            }
            else
            {
                // Restoration failed.
                Debug.Log("Transaction Restoration Failed");
            }
        });
    }
}
