using UnityEngine.Purchasing;
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Wrapper around UnityIAP.
/// </summary>
public class Store : MonoSingleton<Store>, IStoreListener
{
    IStoreController m_StoreController;  // The Unity Purchasing system.

    /// <summary>
    /// Only one purchase is tracked at a time. A second PurchaseProduct call replaces both fields,
    /// so any later result is reported through the newest callback and offer.
    /// </summary>
    private Action<bool> callback;
    private Offer offer;

    public Store() {}

    private void SafeCallback(bool b)
    {
        if (callback != null)
        {
            callback(b);
        }
    }

    /// <summary>
    /// Create in-app purchase catalog from offers.
    /// </summary>
    public void InitializeWithOffers(Offer[] offers)
    {
        // offers must not be null. Each offer adds one or two product ids to the catalog.
        Debug.LogWarning("Initializing Store with " + offers.Length + " products.");

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (Offer o in offers)
        {
            Debug.LogWarning("Adding product " + o.pricing.external_product_id);
            // Both the current and the base pricing are registered so GetLocalizedPrices can fill
            // in a store price for each of them.
            builder.AddProduct(o.pricing.external_product_id, ProductType.Consumable);

            if (o.base_pricing != null)
            {
                Debug.LogWarning("Adding product " + o.base_pricing.external_product_id);
                builder.AddProduct(o.base_pricing.external_product_id, ProductType.Consumable);
            }
        }

        // Initialization finishes asynchronously through OnInitialized or OnInitializeFailed.
        // Until it succeeds, CanMakePayments stays false and purchases fail at once.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogWarning("Initialize Failed: " + error);
    }

    public bool CanMakePayments()
    {
        return (m_StoreController != null);
    }

    /// <summary>
    /// Purchase in-app product.
    /// </summary>
    public void PurchaseProduct(Offer offer, Action<bool> callback)
    {
        this.callback = callback;    // Store callback to use later
        this.offer = offer;

        string productId = offer.pricing.external_product_id;    // Extract product id from server entity

        // Check that FC user is logged in
        if (!FishingClubInterface.GetInstance().IsAuthenticated())
        {
            Debug.LogWarning("Cannot purchase " + productId + ", user not authenticated.");
            SafeCallback(false);
            return;
        }

        // Check that store is initialized
        if (m_StoreController == null)
        {
            Debug.LogWarning("Cannot purchase " + productId + ", store not initialized.");
            SafeCallback(false);
            return;
        }

        // Check that product exists and is available
        Product product = m_StoreController.products.WithID(productId);
        // WithID yields null for an id that was not in the catalog passed to InitializeWithOffers.
        if (product != null && product.availableToPurchase)
        {
            // Initiate purchase, ProcessPurchase callback will be called next
            m_StoreController.InitiatePurchase(product);
        }
        else
        {
            Debug.LogWarning("Cannot purchase " + productId + ", product not available.");
            SafeCallback(false);
            return;
        }
    }

    /// <summary>
    /// The product id comes from the stored offer, not from the purchased product. The price is
    /// sent in hundredths and truncated, so 0.995 becomes 99.
    /// </summary>
    void SendAnalytics(Product product, string receipt, string signature)
    {
        // Send analytics
        TheFishingClub.Analytics.Analytics.Transaction(
            offer.pricing.external_product_id,
            (int) (product.metadata.localizedPrice * 100),
            product.metadata.isoCurrencyCode,
            receipt,
            signature);
    }

    /// <summary>
    /// Process an in-app purchase.
    /// </summary>
    /// <returns>Process result. </returns>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;

        // Decode receipt JSON
        Hashtable receipt_w = (Hashtable) JSON.JsonDecode(product.receipt);
        // The Unity IAP receipt is a JSON wrapper whose Payload field holds the store-specific
        // receipt.
        string payload = (string) receipt_w["Payload"];

        FishingClubInterface client = FishingClubInterface.GetInstance();
        Debug.LogWarning("Processing receipt for " + product.definition.id);
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Process receipt
            if (client.IsAuthenticated())
            {
                // Confirmation waits for the server's answer. When the user is not authenticated,
                // no request is sent, nothing is confirmed and no callback runs, so the purchase
                // stays pending for Unity IAP to deliver again.
                client.ProcessReceiptAppStore(
                    payload,
                    new Action<GameError>(
                    delegate(GameError error)
                    {
                        if (error == null)
                        {
                            SendAnalytics(product, payload, null);

                            // Confirm purchase
                            m_StoreController.ConfirmPendingPurchase(product);
                            SafeCallback(true);
                        }
                        else
                        {
                            SafeCallback(false);
                        }
                    }));
            }


            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch.Is useful when saving purchased products to the app.
            // In this case we return Pending, because we'll await response from the server and confirm the purchase after that
            return PurchaseProcessingResult.Pending;
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            // On Google Play the payload is itself JSON. "json" holds the purchase data as a
            // string that must be decoded again, and "signature" signs that string.
            Hashtable google_resp = (Hashtable) JSON.JsonDecode(payload);

            string json = (string) google_resp["json"];
            Hashtable google_receipt = (Hashtable) JSON.JsonDecode(json);

            string signature = (string) google_resp["signature"];

            string token = (string) google_receipt["purchaseToken"];
            string id = (string) google_receipt["productId"];

            if (client.IsAuthenticated())
            {
                // The server checks the purchase by product id and token. Analytics gets the
                // signed json and its signature unchanged.
                client.ProcessReceiptGooglePlay(
                    id,
                    token,
                    new Action<GameError>(
                    delegate(GameError error)
                    {
                        if (error == null)
                        {
                            SendAnalytics(product, json, signature);

                            // Confirm purchase
                            m_StoreController.ConfirmPendingPurchase(product);
                            SafeCallback(true);
                        }
                        else
                        {
                            SafeCallback(false);
                        }
                    }));
            }


            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch.Is useful when saving purchased products to the app.
            // In this case we return Pending, because we'll await response from the server and confirm the purchase after that
            return PurchaseProcessingResult.Pending;
        }
        else // Editor
        {
            // Call back
            SafeCallback(true);

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch.Is useful when saving purchased products to the app.
            // In this case we return Complete, so not to await confirmation from the server.
            return PurchaseProcessingResult.Complete;
        }
    }

    /// <summary>
    /// The failure reason is ignored; the caller only learns that the purchase did not go through.
    /// </summary>
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        SafeCallback(false);
    }

    /// <summary>
    /// The result is first followed by second, e.g. 4 and 3 bytes give a 7-byte array. Neither
    /// input may be null.
    /// </summary>
    static byte[] ConcatByteArrays(byte[] first, byte[] second)
    {
        byte[] buffer = new byte[first.Length + second.Length];
        Buffer.BlockCopy(first, 0, buffer, 0, first.Length);
        Buffer.BlockCopy(second, 0, buffer, first.Length, second.Length);
        return buffer;
    }

    /// <summary>
    /// Create hash from logged-in Player's id.
    /// </summary>
    /// <returns>Hash.</returns>
    string CreateUserHash()
    {
        // Requires a logged-in player with a non-null name. The id bytes use the platform's byte
        // order. SHA-256 gives 32 bytes, which Base64 turns into 44 characters.
        Player player = FishingClubInterface.GetInstance().player;

        SHA256Managed sha = new SHA256Managed();
        byte[] source = ConcatByteArrays(
            BitConverter.GetBytes(player.id),
            Encoding.UTF8.GetBytes(player.name));
        byte[] sha256_hash = sha.ComputeHash(source);
        sha.Clear();

        return Convert.ToBase64String(sha256_hash);

    }

    void GetLocalizedPrice(Pricing pricing)
    {
        Product product = m_StoreController.products.WithID(pricing.external_product_id);
        if (product != null)
        {
            // Only the first price entry is overwritten, so prices must be non-empty. Ids unknown
            // to the store keep their server text.
            pricing.prices[0].localized = product.metadata.localizedPriceString;
        }
    }

    /// <summary>
    /// Get localized prices from Store.
    /// </summary>
    public void GetLocalizedPrices(Offer[] offers, Action callback)
    {
        // The callback always runs, also when the store is not ready or offers is empty. Prices
        // then keep their server values.
        if (m_StoreController != null && offers.Length > 0)
        {
            foreach (Offer o in offers)
            {
                GetLocalizedPrice(o.pricing);
                if (o.base_pricing != null)
                {
                    GetLocalizedPrice(o.base_pricing);
                }
            }
        }

        callback();
    }
}
