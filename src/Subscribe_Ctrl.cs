/*
 * Runs a subscription dialog that slides in from 1200 units above. It starts a purchase of the
 * first configured subscription product, or a restore, and listens to the remote manager's
 * purchase events until either one arrives. A success leaves for the coloring map, and a failure
 * shows a retry message.
 */
using UnityEngine.UI;
using UnityEngine;

using Red;

public class Subscribe_Ctrl : DialogController
{
    public GameObject RestoreButton;
    public Text m_message;

    RemoteManager.IAPCallback OnPurchaseSuccessfulCallback;
    RemoteManager.IAPCallback OnPurchaseFailedCallback;

    protected override bool OnInitialize()
    {
        MoveBy(gameObject, new Vector3(0f, 1200f, 0f));

        // Only need a restore button for iOS
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            RestoreButton.SetActive(true);
        }
        else
        {
            RestoreButton.SetActive(false);
        }

        // The delegates are cached once, so each request adds, and each reply removes, the same
        // pair.
        OnPurchaseSuccessfulCallback = OnPurchaseSuccessful;
        OnPurchaseFailedCallback = OnPurchaseFailed;

        return true;
    }

    protected override void OnTerminate()
    {
    }

    protected override void OnEnter()
    {
        SlideDown(gameObject, 1200f, 0.5f, () => { Entered(); });
    }

    protected override void OnExit()
    {
        SlideUp(gameObject, 1200f, 0.5f, () => { Exited(); });
    }

    // Request Buy Subscription
    public void OnBuySubscription()
    {
        Debug.Log("Buy Subscription");

        // Handlers are attached before the request. Nothing is bought when the config, its
        // subscribe data or the product id list is missing or empty, and only the first id is
        // used.
        Managers.RemoteManager.PurchaseSuccessful += OnPurchaseSuccessfulCallback;
        Managers.RemoteManager.PurchaseFailed += OnPurchaseFailedCallback;

        GameConfigData GameConfigData = Managers.DataHub.GetData<GameConfigData>();
        if (GameConfigData != null && GameConfigData.SubscribeData != null
            && GameConfigData.SubscribeData.SubscriptionProductIds.Count > 0)
        {
            Managers.RemoteManager.PurchaseSubscription(GameConfigData.SubscribeData.SubscriptionProductIds[0]);
        }
    }

    // Request Reload Purchased Products
    public void OnReloadPurchases()
    {
        Debug.Log("Reload Purchases");
        // Restores report through the same success and failure events as a purchase.
        Managers.RemoteManager.PurchaseSuccessful += OnPurchaseSuccessfulCallback;
        Managers.RemoteManager.PurchaseFailed += OnPurchaseFailedCallback;

        Managers.RemoteManager.RestorePurchases();
    }

    // On Purchase Successful
    public void OnPurchaseSuccessful(string _productID, string _info)
    {
        // Both handlers are removed whichever event fires first.
        Managers.RemoteManager.PurchaseSuccessful -= OnPurchaseSuccessfulCallback;
        Managers.RemoteManager.PurchaseFailed -= OnPurchaseFailedCallback;

        Managers.LocationManager.GoTo("ColoringMap");
    }

    // On Purchase Failed
    public void OnPurchaseFailed(string _productID, string _info)
    {
        m_message.text = "Purchase Failed\n Try Again!";
        Managers.RemoteManager.PurchaseSuccessful -= OnPurchaseSuccessfulCallback;
        Managers.RemoteManager.PurchaseFailed -= OnPurchaseFailedCallback;
    }
}
