using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Core;

/// <summary>
/// The game's side of the store (Unity IAP), on the NetworkManager object. The products are the
/// real-money items of the shop definition. A paid purchase is sent to the server as buyItemIAP
/// and stays pending until the server's reward closes it (reward key "IAP", CloseTransaction).
/// </summary>
public class IAP : MonoBehaviour, IStoreListener
{
    private IStoreController controller;
    private bool initializing;

    // Paid purchases the server has not confirmed yet, by transaction id.
    private Dictionary<string, Product> transactions = new Dictionary<string, Product>();

    /// <summary>
    /// Asks the store for the shop's products the first time; later calls only copy the prices
    /// into the shop definition again (it may have been reloaded).
    /// </summary>
    public void Init()
    {
        if (controller != null)
        {
            UpdateShopItems();
            return;
        }
        if (initializing)
        {
            return;
        }

        Core.Class.Shop.Shop.Data shopDef = App.getShopDef().getData();
        if (shopDef == null || shopDef.IAP == null)
        {
            return;
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (Core.Class.Shop.Shop.ShopItem item in shopDef.IAP)
        {
            if (item != null && !string.IsNullOrEmpty(item.uid))
            {
                builder.AddProduct(Constants.Add_IAP_Header(item.uid), ProductType.Consumable);
            }
        }
        initializing = true;
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
    {
        initializing = false;
        controller = storeController;
        UpdateShopItems();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        initializing = false;
        Debug.LogWarning("IAP: store not available (" + error + ")");
    }

    /// <summary>
    /// Shop items with a store product get its localized price and become purchasable.
    /// </summary>
    private void UpdateShopItems()
    {
        Core.Class.Shop.Shop.Data shopDef = App.getShopDef().getData();
        if (shopDef == null || shopDef.IAP == null)
        {
            return;
        }
        foreach (Core.Class.Shop.Shop.ShopItem item in shopDef.IAP)
        {
            if (item == null)
            {
                continue;
            }
            Product p = GetProduct(Constants.Add_IAP_Header(item.uid));
            item.initialized = (p != null);
            if (p != null)
            {
                item.costString = p.metadata.localizedPriceString;
                item.costIAP = p.metadata.localizedPrice;
            }
        }
    }

    public Product[] getProducts()
    {
        if (controller == null)
        {
            return new Product[0];
        }
        return controller.products.all;
    }

    public Product GetProduct(string productId)
    {
        if (controller == null || string.IsNullOrEmpty(productId))
        {
            return null;
        }
        return controller.products.WithID(productId);
    }

    /// <summary>
    /// The product's price as the store shows it, or null when the store does not know it.
    /// </summary>
    public string GetLocalizedText(string productId)
    {
        Product p = GetProduct(productId);
        if (p == null)
        {
            return null;
        }
        return p.metadata.localizedPriceString;
    }

    public void DoBuyConsumableAsync(string productId)
    {
        Product p = GetProduct(productId);
        if (p == null || !p.availableToPurchase)
        {
            Debug.LogWarning("IAP: product not available " + productId);
            App.ShowModalPanel(App.T("purchase"), App.T("iap_not_ready"), ModalPanelManager.Avatar.COLONELERROR);
            return;
        }
        controller.InitiatePurchase(p);
    }

    /// <summary>
    /// A paid purchase: the server checks the receipt and gives the pack; until it answers the
    /// purchase stays pending in the store.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product p = e.purchasedProduct;
        string transactionID = string.IsNullOrEmpty(p.transactionID) ? p.definition.id : p.transactionID;
        transactions[transactionID] = p;

        var data = new Dictionary<string, object>();
        data.Add("uid", p.definition.id);
        data.Add("transactionID", transactionID);
        data.Add("receipt", p.receipt);
        App.getNetworkManager().queryEvent("buyItemIAP", data, p.definition.id);
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.LogWarning("IAP: purchase failed " + (product != null ? product.definition.id : string.Empty) + " (" + reason + ")");
        if (reason != PurchaseFailureReason.UserCancelled)
        {
            App.ShowModalPanel(App.T("purchase"), App.T("purchaseFailed"), ModalPanelManager.Avatar.COLONELERROR);
        }
    }

    /// <summary>
    /// A pending purchase by transaction id (or product id).
    /// </summary>
    public Product getTransaction(string uid)
    {
        if (string.IsNullOrEmpty(uid))
        {
            return null;
        }
        Product p;
        if (transactions.TryGetValue(uid, out p))
        {
            return p;
        }
        foreach (Product t in transactions.Values)
        {
            if (t.definition.id == uid)
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// The server has given the purchase: the store may forget it.
    /// </summary>
    public void CloseTransaction(string uid)
    {
        Product p = getTransaction(uid);
        if (p == null)
        {
            return;
        }
        if (controller != null)
        {
            controller.ConfirmPendingPurchase(p);
        }
        List<string> keys = new List<string>();
        foreach (KeyValuePair<string, Product> pair in transactions)
        {
            if (pair.Value == p)
            {
                keys.Add(pair.Key);
            }
        }
        foreach (string key in keys)
        {
            transactions.Remove(key);
        }
    }
}
