/*
 * Sells consumable article packages and one subscription through Unity IAP on Android and iOS, and
 * has the app's shop service validate each store receipt before the purchase is confirmed. The
 * constructor loads articles from the shop service and registers one product per article plus the
 * subscription. Unity IAP then calls OnInitialized, which stores the controller that BuyArticle
 * and BuySubscription require. A Buy call saves the caller's three callbacks in shared fields, and
 * the store answers through ProcessPurchase or OnPurchaseFailed. ProcessPurchase sends the receipt
 * data to the server, and the server's success or error handler confirms the pending transaction,
 * shows a localized dialog and invokes the saved callback.
 */
using System;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using CV;
using CV.Localization;
using CV.MVVM;

namespace TELTALIA
{
    public class InAppPurchaseStore : IStoreListener, IInAppPurchaseStore
    {
        /// <summary>
        /// Prefix of every article product id; an article with Uid 42 becomes "package.42", both
        /// when registered and when bought.
        /// </summary>
        private const string _packageIdPrefix = "package.";
        private const string _teltaliaSubscriptionId = "teltalia.subscription";
        /// <summary>
        /// Apple store id of the subscription; on Google Play the product id itself is used as the
        /// store id.
        /// </summary>
        private const string _iosTeltaliaSubscriptionId = "1";
        /// <summary>
        /// Set only by OnInitialized, so it stays null until Unity IAP has finished initializing,
        /// which is what IsInitialized reports.
        /// </summary>
        private IStoreController _controller;
        private readonly IWarningDialogPresenter _warningDialogPresenter;
        private readonly ShopService _shopService;
        private readonly IUSerSettings _userSettings;
        private readonly Localizator _localizator;

        public bool SupportsInAppStore => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        public bool IsInitialized => _controller != null;

        /// <summary>
        /// Callbacks of the purchase in progress. Only one set is kept, so a second Buy call before
        /// the first ends replaces the first caller's callbacks.
        /// </summary>
        private Action _purchaseCompleted;
        private Action _processingPurchase;
        private IInAppPurchaseStore.PurchaseFailed _purchaseFailed;

        public InAppPurchaseStore(IWarningDialogPresenter warningDialogPresenter, ShopService shopService, IUSerSettings userSettings, Localizator localizator)
        {
            _warningDialogPresenter = warningDialogPresenter;
            _shopService = shopService;
            _userSettings = userSettings;
            _localizator = localizator;
            // On other platforms initialization never starts, so IsInitialized stays false and
            // both Buy methods throw.
            if (SupportsInAppStore) InitializeStore();
        }

        private void InitializeStore()
        {
            // Products can only be registered once the article list has arrived, so Unity IAP
            // initialization runs inside this callback; an error from the service leaves the store
            // uninitialized.
            _shopService.GetDrillStoreArticles(articles =>
            {
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                foreach (Article article in articles)
                {
                    // An article gets a store id only for the stores it has an id for;
                    // CanBuyArticle checks the same two fields per platform.
                    IDs ids = new IDs();
                    if (!string.IsNullOrEmpty(article.AppleId)) ids.Add(article.AppleId, AppleAppStore.Name);
                    if (!string.IsNullOrEmpty(article.GoogleId)) ids.Add(article.GoogleId, GooglePlay.Name);
                    // Articles are registered as consumables under ArticleProductId, the same id
                    // BuyArticle later passes to InitiatePurchase.
                    builder.AddProduct(ArticleProductId(article), ProductType.Consumable, ids);
                }
                builder.AddProduct(_teltaliaSubscriptionId, ProductType.Subscription, new IDs{
                    { _iosTeltaliaSubscriptionId, AppleAppStore.Name },
                    { _teltaliaSubscriptionId, GooglePlay.Name }
                });

                // Unity IAP reports the result asynchronously through OnInitialized or
                // OnInitializeFailed on this object.
                UnityPurchasing.Initialize(this, builder);
            }, (errorCode, errorMessage) => { });
        }

        /// <summary>Starts the purchase of the subscription.</summary>
        public void BuySubscription(Action processingPurchase, Action completed, IInAppPurchaseStore.PurchaseFailed failed)
        {
            if (!IsInitialized) throw new InvalidOperationException("Store is not initialized.");

            // Callbacks are stored before InitiatePurchase because the store answers later through
            // ProcessPurchase or OnPurchaseFailed, which read these fields.
            _processingPurchase = processingPurchase;
            _purchaseCompleted = completed;
            _purchaseFailed = failed;
            // Queues a localized dialog telling the user the receipt is being retrieved and
            // validated; OnPurchaseFailed closes it.
            MainThreadTaskScheduler.ScheduleTask(() =>
            {
                _warningDialogPresenter.Show(_localizator.GetTranslationByKey("InApp_Purchase_Retreiving_And_Validating_Receit_Title"),
                    _localizator.GetTranslationByKey("InApp_Purchase_Retreiving_And_Validating_Receit_Message"));
            }, 5000);

            _controller.InitiatePurchase(_teltaliaSubscriptionId);
        }

        /// <summary>Starts the purchase of the given article.</summary>
        public void BuyArticle(Article article, Action processingPurchase, Action completed, IInAppPurchaseStore.PurchaseFailed failed)
        {
            if (!IsInitialized) throw new InvalidOperationException("Store is not initialized.");
            // Stops a purchase for which the current platform's store has no product id.
            if (!CanBuyArticle(article)) throw new InvalidOperationException("Article does not have product for current platform.");

            _processingPurchase = processingPurchase;
            _purchaseCompleted = completed;
            _purchaseFailed = failed;
            MainThreadTaskScheduler.ScheduleTask(() =>
            {
                _warningDialogPresenter.Show(_localizator.GetTranslationByKey("InApp_Purchase_Retreiving_And_Validating_Receit_Title"),
                    _localizator.GetTranslationByKey("InApp_Purchase_Retreiving_And_Validating_Receit_Message"));
            }, 5000);

            _controller.InitiatePurchase(_packageIdPrefix + article.Uid);
        }

        /// <summary>
        /// True only on Android with a Google id or on iOS with an Apple id; every other platform
        /// returns false.
        /// </summary>
        public bool CanBuyArticle(Article article)
        {
            if (Application.platform == RuntimePlatform.Android && !string.IsNullOrEmpty(article.GoogleId)) return true;
            if (Application.platform == RuntimePlatform.IPhonePlayer && !string.IsNullOrEmpty(article.AppleId)) return true;
            return false;
        }

        /// <summary>
        /// Unity IAP calls this once initialization succeeds; only the controller is kept.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) => _controller = controller;

        /// <summary>
        /// Unity IAP calls this for each purchase, including ones left unfinished in an earlier
        /// session. Pending keeps the transaction open at the store, which delivers it again later
        /// unless ConfirmPendingPurchase is called. The completion handlers and the 409 handlers
        /// make that call once the server has answered.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Debug.Log($"Processing purchase for product with id {e.purchasedProduct.definition.id}.");

            // Without a logged-in user, or for a Player account, the transaction is left pending
            // for a later delivery.
            if (_userSettings.UserId == 0)
            {
                Debug.Log($"Currently no user is logged in so I really do not know how to process this transaction.");
                return PurchaseProcessingResult.Pending;
            }
            if (_userSettings.UserRight == UserRight.Player)
            {
                Debug.Log($"Player users should not be able to prurchase anything so in this case also,I am not sure how to process this transaction.");
                return PurchaseProcessingResult.Pending;
            }

            _processingPurchase?.Invoke();
            // Consumables are treated as article packages, while a subscription must also match
            // the single registered subscription id.
            if (e.purchasedProduct.definition.type == ProductType.Consumable)
            {
                //Package purchase
                if (Application.platform == RuntimePlatform.Android)
                {
                    // The server receives the purchase token, package name and product id read
                    // from the Google receipt.
                    PlayStoreData playStoreData = GetPlayStoreData(e);
                    _shopService.CompletePackagePurchaseForPlayStore(playStoreData.PurchaseToken, playStoreData.PackageName, playStoreData.ProductId,
                        () => CompleteArticlePurchase(e.purchasedProduct),
                        (code, errorMessage) => HandleArticleCompletitionErrors(code, e.purchasedProduct));
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    _shopService.CompletePackagePurchaseForAppleStore(GetAppStoreReceitData(e), e.purchasedProduct.definition.storeSpecificId,
                        () => CompleteArticlePurchase(e.purchasedProduct),
                        (code, errorMessage) => HandleArticleCompletitionErrors(code, e.purchasedProduct));
                else
                {
                    Debug.Log("No support for this platform.");
                    return PurchaseProcessingResult.Pending;
                }
            }
            else if (e.purchasedProduct.definition.type == ProductType.Subscription && e.purchasedProduct.definition.id == _teltaliaSubscriptionId)
            {
                // Subscription purchase
                if (Application.platform == RuntimePlatform.Android)
                {
                    PlayStoreData playStoreData = GetPlayStoreData(e);
                    _shopService.CompleteSubscriptionPurchaseForPlayStore(playStoreData.PurchaseToken, playStoreData.PackageName, playStoreData.ProductId,
                        () => CompleteSubscriptionPurchase(e.purchasedProduct),
                        (code, errorMessage) => HandleSubscirpitonCompletitionErrors(code, e.purchasedProduct));
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                    _shopService.CompleteSubscriptionPurchaseForAppleStore(GetAppStoreReceitData(e),
                        () => CompleteSubscriptionPurchase(e.purchasedProduct),
                        (code, errorMessage) => HandleSubscirpitonCompletitionErrors(code, e.purchasedProduct));
                else
                {
                    Debug.Log("No support for this platform.");
                    return PurchaseProcessingResult.Pending;
                }
            }
            else
            {
                Debug.Log($"I do not know what is this case.");
                return PurchaseProcessingResult.Pending;
            }

            // Returned even after the server request has been sent, because the handlers confirm
            // the transaction only when the server replies.
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Store-side failure: it closes the waiting dialog and reports with true, while the server
        /// error handlers report with false.
        /// </summary>
        public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
        {
            _warningDialogPresenter.Close();
            Debug.Log($"Purchase failed: {r}");
            _purchaseFailed?.Invoke(true, "Purchase failed.");
            RemoveCallbacks();
        }

        /// <summary>
        /// Only logs the reason; the controller stays null, so the store remains uninitialized.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("Billing failed to initialize!");
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    Debug.Log("Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    Debug.Log("No products available for purchase!");
                    break;
            }
        }

        /// <summary>
        /// Same logging as the other overload; the extra string is not logged.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error, string par)
        {
            Debug.Log("Billing failed to initialize!");
            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    Debug.Log("Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    Debug.Log("No products available for purchase!");
                    break;
            }
        }

        private void CompleteSubscriptionPurchase(Product product)
        {
            _controller.ConfirmPendingPurchase(product);
            // The expiration is set locally to one year after the device clock's current time and
            // saved, whatever the server returns.
            _userSettings.ExpirationDate = DateTime.Now.AddYears(1);
            _userSettings.Save();
            updateExpirationDateAfterPurchase();
            _warningDialogPresenter.Show(_localizator.GetTranslationByKey("Subscription_Purchase_Succesful_Title"),
                _localizator.GetTranslationByKey("Subscription_Purchase_Succesful_Message"));
            _purchaseCompleted?.Invoke();
            RemoveCallbacks();
        }

        /// <summary>
        /// A 409 from the server is taken to mean it already has the transaction. The purchase is
        /// still confirmed so the store stops redelivering it, a notice is shown, and the method
        /// returns before the failure callback.
        /// </summary>
        private void HandleSubscirpitonCompletitionErrors(int code, Product product)
        {
            if (code == 409)
            {
                _controller.ConfirmPendingPurchase(product);
                _warningDialogPresenter.Show(_localizator.GetTranslationByKey("Subscription_Purchase_Transaction_Already_Exists_Title"),
                _localizator.GetTranslationByKey("Subscription_Purchase_Transaction_Already_Exists_Message"));
                return;
            }
            else
            {
                // Any other code leaves the transaction pending, so the store can deliver it to
                // ProcessPurchase again.
                _warningDialogPresenter.Show(_localizator.GetTranslationByKey("Subscription_Purchase_Failure_Title"),
                    _localizator.GetTranslationByKey("Subscription_Purchase_Failure_Message"));
                _purchaseFailed?.Invoke(false, "There was an error during the purchase.");
            }
            RemoveCallbacks();
        }

        /// <summary>
        /// Confirms the consumable only after the server has accepted it, then shows success and
        /// notifies the caller.
        /// </summary>
        private void CompleteArticlePurchase(Product product)
        {
            _controller.ConfirmPendingPurchase(product);
            _warningDialogPresenter.Show(_localizator.GetTranslationByKey("Package_Purchase_Succesful_Title"),
                _localizator.GetTranslationByKey("Package_Purchase_Succesful_Message"));
            _purchaseCompleted?.Invoke();
            RemoveCallbacks();
        }

        /// <summary>
        /// Same handling as the subscription error handler with package texts: a 409 confirms the
        /// purchase, and other codes leave it pending and report failure.
        /// </summary>
        private void HandleArticleCompletitionErrors(int code, Product product)
        {
            if (code == 409)
            {
                _controller.ConfirmPendingPurchase(product);
                _warningDialogPresenter.Show(_localizator.GetTranslationByKey("Package_Purchase_Transaction_Already_Exists_Title"),
                _localizator.GetTranslationByKey("Package_Purchase_Transaction_Already_Exists_Message"));
                return;
            }
            else
            {
                _warningDialogPresenter.Show(_localizator.GetTranslationByKey("Package_Purchase_Failure_Title"),
                    _localizator.GetTranslationByKey("Package_Purchase_Failure_Message"));
                _purchaseFailed?.Invoke(false, "There was an error during the purchase.");
            }
            RemoveCallbacks();
        }

        /// <summary>
        /// Ends the current purchase so that later store events cannot reach the callbacks of a
        /// finished one.
        /// </summary>
        private void RemoveCallbacks()
        {
            _processingPurchase = null;
            _purchaseCompleted = null;
            _purchaseFailed = null;
        }

        string ArticleProductId(Article article) => _packageIdPrefix + article.Uid;

        /// <summary>
        /// Unity IAP wraps the store receipt in a JSON object; its Payload field is sent to the
        /// server for Apple validation.
        /// </summary>
        private string GetAppStoreReceitData(PurchaseEventArgs e) => JObject.Parse(e.purchasedProduct.receipt)["Payload"].ToString();
        private PlayStoreData GetPlayStoreData(PurchaseEventArgs e)
        {
            // For Google Play the Payload is itself a JSON string whose json field is another JSON
            // string, so three parses are needed to reach the purchase fields. A missing field
            // makes the indexer return null, and ToString then throws.
            JObject json = JObject.Parse(JObject.Parse(JObject.Parse(e.purchasedProduct.receipt)["Payload"].ToString())["json"].ToString());
            return new PlayStoreData
            {
                PurchaseToken = json["purchaseToken"].ToString(),
                PackageName = json["packageName"].ToString(),
                ProductId = json["productId"].ToString()
            };
        }

        /// <summary>
        /// Carries the Google purchase fields the server needs to verify a Play Store purchase.
        /// </summary>
        public class PlayStoreData
        {
            public string PurchaseToken;
            public string PackageName;
            public string ProductId;
        }

        private void updateExpirationDateAfterPurchase()
        {
        }
    }
}
