/*
 * Buying goes in two steps: Start asks Unity IAP to set up the three consumable packs unless a
 * store controller is already held, and OnInitialized keeps the controller that later buys use.
 * Each Buy method passes its product id to BuyProductID, which sets PublicInfo.IsOnBuying and
 * starts the purchase; ProcessPurchase or OnPurchaseFailed clears the flag again. A completed
 * purchase adds that pack's hint points and saves the total under PlayerHintPoints, the
 * PlayerPrefs key that AdManager also writes.
 */
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells hint points through Unity IAP. One instance lives across scenes, and the store
/// controller is static, so every scene's store panel reads its prices from it.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public static IAPManager Instance;
    /// <summary>
    /// This stays null until OnInitialized runs, and remains null if initialization fails; while it
    /// is null, every buy is skipped.
    /// </summary>
    public static IStoreController m_StoreController;

    private const string hintPoints20 = "hint_points_20";
    private const string hintPoints50 = "hint_points_50";
    private const string hintPoints100 = "hint_points_100";

    void Awake()
    {
        // A copy made by a later cover load removes itself before it can claim Instance.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        if (m_StoreController == null)
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(hintPoints20, ProductType.Consumable);
            builder.AddProduct(hintPoints50, ProductType.Consumable);
            builder.AddProduct(hintPoints100, ProductType.Consumable);
            UnityPurchasing.Initialize(this, builder);
        }
    }

    public void Buy20HintPoints()
    {
        BuyProductID(hintPoints20);
    }

    public void Buy50HintPoints()
    {
        BuyProductID(hintPoints50);
    }

    public void Buy100HintPoints()
    {
        BuyProductID(hintPoints100);
    }

    /// <summary>
    /// PublicInfo.IsOnBuying stays set until the store answers, paid or not.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (m_StoreController != null)
        {
            PublicInfo.IsOnBuying = true;
            m_StoreController.InitiatePurchase(m_StoreController.products.WithID(productId));
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // An id outside the three packs adds nothing, but the total is still saved and the
        // purchase is still reported Complete.
        switch (args.purchasedProduct.definition.id)
        {
            case hintPoints20:
                PlayerHintPoints.PlayerHintPointsNumber += (int)PublicInfo.RewardType.TwentyHintPoints;
                break;
            case hintPoints50:
                PlayerHintPoints.PlayerHintPointsNumber += (int)PublicInfo.RewardType.FiftyHintPoints;
                break;
            case hintPoints100:
                PlayerHintPoints.PlayerHintPointsNumber += (int)PublicInfo.RewardType.HundredHintPoints;
                break;
        }
        PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
        PublicInfo.IsOnBuying = false;
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        PublicInfo.IsOnBuying = false;
    }
}
