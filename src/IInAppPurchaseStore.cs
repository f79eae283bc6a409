using System;
using TELTALIA.Models;

namespace TELTALIA
{
    /// <summary>
    /// Purchases through the platform's store (the subscription and drill articles).
    /// </summary>
    public interface IInAppPurchaseStore
    {
        /// <summary>
        /// storeFailure: the store refused the purchase; otherwise the backend did not confirm it.
        /// </summary>
        delegate void PurchaseFailed(bool storeFailure, string message);

        bool SupportsInAppStore { get; }
        bool IsInitialized { get; }
        void BuySubscription(Action processingPurchase, Action completed, PurchaseFailed failed);
        void BuyArticle(Article article, Action processingPurchase, Action completed, PurchaseFailed failed);
        bool CanBuyArticle(Article article);
    }
}
