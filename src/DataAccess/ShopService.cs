/*
 * Talks to the backend's shop: it lists the drill store's and an organisation's articles,
 * downloads an article into local storage, adds scenes to an organisation's article and confirms
 * store purchases. DownloadArticle fetches the article's description and requests each scene file.
 * storeArticle then writes the scenes, package, scene links and article record in one database
 * transaction. All purchase confirmations go through confirmPurchase, which posts the store data
 * with the user's authorization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using OneOf;
using SqliteExtensions.Synchronization;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// The backend's articles: the drill store, the organisations' portals, an article's download
    /// into the local packages, and the confirmation of the stores' purchases.
    /// </summary>
    public class ShopService
    {
        private readonly IHCVApplication _application;
        private readonly IUSerSettings _userSettings;
        /// <summary>
        /// Used only to open the transaction that groups storeArticle's writes.
        /// </summary>
        private readonly SynchronizationService _synchronizationService;
        private readonly IPackageRepository _packageRepository;
        private readonly ISceneRepository _sceneRepository;
        private readonly IArticleRepository _articleRepository;

        public ShopService(IHCVApplication application, IUSerSettings userSettings, SynchronizationService synchronizationService,
            IPackageRepository packageRepository, ISceneRepository sceneRepository, IArticleRepository articleRepository)
        {
            _application = application;
            _userSettings = userSettings;
            _synchronizationService = synchronizationService;
            _packageRepository = packageRepository;
            _sceneRepository = sceneRepository;
            _articleRepository = articleRepository;
        }

        public void GetDrillStoreArticles(Action<IEnumerable<Article>> onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/shop/articles", HTTPMethods.Get, null,
                response => onSuccess(JsonConvert.DeserializeObject<List<Article>>(response.DataAsText)), onFail).Send();
        }

        public void GetAvailableArticlesInOrganisation(long organisationUid, Action<IEnumerable<OneOf<Article, ArticleGroup>>> onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/organisations/" + organisationUid + "/articles", HTTPMethods.Get, null, response =>
            {
                // Each item carries either an article or a group. A non-null Article wins, and
                // anything else becomes the group case, even when Group is also null.
                var items = JsonConvert.DeserializeObject<List<ArticleOrGroup>>(response.DataAsText);
                onSuccess(items.Select(x => x.Article != null ? OneOf<Article, ArticleGroup>.FromT0(x.Article) : OneOf<Article, ArticleGroup>.FromT1(x.Group)).ToList());
            }, onFail).Send();
        }

        /// <summary>
        /// Stores the article's package and scenes (marked purchased) with their files, or, for an
        /// article downloaded before, brings them up to date; the article then counts as downloaded.
        /// </summary>
        public void DownloadArticle(Article article, Action<Package> onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/articles/" + article.Uid, HTTPMethods.Get, null, response =>
            {
                // Each scene's file is requested to its local scene path, keyed by the scene id,
                // before the records are stored.
                var content = JsonConvert.DeserializeObject<ArticleContent>(response.DataAsText);
                foreach (var scene in content.Scenes)
                {
                    var failed = false;
                    ServerFiles.Download(_application, scene.Id, ServerFiles.ScenePath(_application, scene.Id), () => { },
                        (code, message) => { failed = true; onFail(code, message); }, null);
                    if (failed) return;
                }
                onSuccess(storeArticle(content));
            }, onFail).Send();
        }

        private Package storeArticle(ArticleContent content)
        {
            // The existing package and scenes are read before the transaction opens; the package
            // is matched by the article's Uid and the scenes by their backend ids.
            var package = _packageRepository.GetByUid(content.Uid);
            var storedScenes = _sceneRepository.GetAll().ToList();
            using (var transaction = _synchronizationService.BeginTransaction())
            {
                foreach (var scene in content.Scenes)
                {
                    // Purchased replaces whatever flags came from the backend, so every scene of a
                    // downloaded article carries exactly this flag.
                    scene.Flags = SceneFlags.Purchased;
                    var storedScene = storedScenes.FirstOrDefault(x => x.Id == scene.Id);
                    if (storedScene == null)
                    {
                        // The scene is added with the backend's id, so a later download finds it
                        // again by that id.
                        _sceneRepository.Add(scene);
                    }
                    else
                    {
                        // A scene the user deleted stays hidden.
                        scene.IsHidden = storedScene.IsHidden;
                        _sceneRepository.Update(scene);
                    }
                }
                // A package seen for the first time is created as a downloadable package. An
                // existing one keeps its Id, type, group and team; only its name, description and
                // keypoints follow the backend.
                if (package == null)
                {
                    package = new Package { Uid = content.Uid, Type = PackageType.DownlodablePackage };
                }
                package.Name = content.Package.Name;
                package.Description = content.Package.Description;
                package.Keypoints = content.Package.Keypoints;
                // A newly built package still has Guid.Empty as its Id, which selects Add; one
                // loaded from the repository is updated.
                if (package.Id == Guid.Empty) _packageRepository.Add(package);
                else _packageRepository.Update(package);
                // The package's scene links are given the article's scenes in the order the
                // backend listed them.
                _packageRepository.UpdateSceneInPackage(package, content.Scenes.Select(x => new SceneInPackage { Scene = x }));

                // The stored LastUpdated is the backend's value for this download.
                var article = new Article { Uid = content.Uid, LastUpdated = content.LastUpdated };
                if (_articleRepository.GetByUid(content.Uid) == null) _articleRepository.Add(article);
                else _articleRepository.Update(article);
                // Commit is reached only after every write above returned without throwing.
                transaction.Commit();
            }
            return package;
        }

        /// <summary>
        /// Adds the scene, with its file, to an organisation's article on the backend.
        /// </summary>
        public void AddSceneToArticle(Article article, Scene scene, Action onSuccess, Action<int, string> onFail)
        {
            // The scene's file is uploaded first. Its details are posted to the article only from
            // the upload's success callback, and onFail serves both steps.
            ServerFiles.Upload(_application, scene.Id, ServerFiles.ScenePath(_application, scene.Id), () =>
            {
                ServerRequest.Create(_application, "/articles/" + article.Uid + "/scenes", HTTPMethods.Post,
                    new { scene.Id, scene.Name, scene.Description, scene.Keypoints, scene.Type }, response => onSuccess(), onFail)
                    .Authorize(_userSettings).Send();
            }, onFail);
        }

        // The confirmations answer 402 when the purchase is not paid and 409 when the backend
        // already has the transaction.
        public void CompletePackagePurchaseForPlayStore(string purchaseToken, string packageName, string productId, Action onSuccess, Action<int, string> onFail)
        {
            // The Play Store confirmations send the purchase token with packageName and productId;
            // the App Store ones send the receipt instead.
            confirmPurchase("/purchases/playstore/package", new { PurchaseToken = purchaseToken, PackageName = packageName, ProductId = productId }, onSuccess, onFail);
        }

        public void CompletePackagePurchaseForAppleStore(string receiptPayload, string storeSpecificId, Action onSuccess, Action<int, string> onFail)
        {
            // StoreSpecificId is sent only for package purchases; the subscription confirmation
            // carries the receipt alone.
            confirmPurchase("/purchases/appstore/package", new { Receipt = receiptPayload, StoreSpecificId = storeSpecificId }, onSuccess, onFail);
        }

        public void CompleteSubscriptionPurchaseForPlayStore(string purchaseToken, string packageName, string productId, Action onSuccess, Action<int, string> onFail)
        {
            confirmPurchase("/purchases/playstore/subscription", new { PurchaseToken = purchaseToken, PackageName = packageName, ProductId = productId }, onSuccess, onFail);
        }

        public void CompleteSubscriptionPurchaseForAppleStore(string receiptPayload, Action onSuccess, Action<int, string> onFail)
        {
            confirmPurchase("/purchases/appstore/subscription", new { Receipt = receiptPayload }, onSuccess, onFail);
        }

        private void confirmPurchase(string path, object purchase, Action onSuccess, Action<int, string> onFail)
        {
            // The anonymous object is serialized as the POST body, and its property names become
            // the JSON field names.
            ServerRequest.Create(_application, path, HTTPMethods.Post, purchase, response => onSuccess(), onFail)
                .Authorize(_userSettings).Send();
        }

        /// <summary>
        /// One entry of the organisation listing; either field may be null, and
        /// GetAvailableArticlesInOrganisation picks the case.
        /// </summary>
        private class ArticleOrGroup
        {
            public Article Article;
            public ArticleGroup Group;
        }

        /// <summary>
        /// The article's full description as returned by /articles/{uid}: its last update time,
        /// package details and scenes.
        /// </summary>
        private class ArticleContent
        {
            public long Uid;
            public DateTime LastUpdated;
            public Package Package;
            public List<Scene> Scenes;
        }
    }
}
