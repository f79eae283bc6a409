using CV.Localization;
using CV.MVVM;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Hosting;
using SqliteExtensions.DataMigration;
using SqliteExtensions.Synchronization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using TELTALIA;
using TELTALIA.DataAccess;
using TELTALIA.DataAccess.AsyncActionProviders;
using TELTALIA.DataAccess.Migrations;
using TELTALIA.Models;
using UnityEngine;
using UnityEngine.Purchasing.StandIn;
using UnityEngine.StandIn;
using Xunit;

namespace Client.Tests
{
    /// <summary>The backend replacement on a free loopback port, with its data in a fresh folder.</summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ServerTests", Guid.NewGuid().ToString());
        public readonly string Address;
        private readonly WebApplication _server;

        public ServerFixture()
        {
            _server = StandInServer.ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(Folder, "server"), "--test-payments", "true" });
            _server.Start();
            Address = _server.Urls.First();
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }

    public class TestApplication : IHCVApplication
    {
        public string TemporaryFolderPath { get; set; }
        public string ScenesFolderPath { get; set; }
        public string ServerAddress { get; set; }
        public bool MobileVersion { get; set; }
    }

    [Collection("UnityEngine stand-in")]
    public class ServerTests : IClassFixture<ServerFixture>
    {
        public class Warnings : IWarningDialogPresenter
        {
            public void Show(string title, string message) { }
            public void Show(string title, string message, Action onClose) { }
            public void Close() { }
        }

        /// <summary>One device of a user: its folders and in-memory database, wired as the app wires them.</summary>
        public class Device
        {
            public TestApplication Application;
            public UserSettings User;
            public SynchronizationService Sync;
            public PackageRepository Packages;
            public SceneRepository Scenes;
            public ArticleRepository Articles;
            public ShopService Shop;

            public Device(ServerFixture server, string email, string password, int userId)
            {
                var folder = Path.Combine(server.Folder, Guid.NewGuid().ToString());
                Application = new TestApplication { TemporaryFolderPath = Path.Combine(folder, "Temp"), ScenesFolderPath = Path.Combine(folder, "Scenes"), ServerAddress = server.Address };
                new TELTALIA.Coach.ApplicationFilesSetup(Application).Setup();
                User = new UserSettings { UserId = userId, Email = email, Password = password, UserRight = UserRight.ExpiredCoach };
                var connection = new SqliteConnection("Data Source=:memory:");
                connection.Open();
                var migrator = new DataMigrator(MigrationScripts.All);
                migrator.Migrate(connection);
                var json = new TELTALIA.JsonSerializer();
                Sync = new SynchronizationService(connection, new ServerConnector(Application, User, json), json, migrator);
                Sync.RegisterAsyncAction(new SceneFileDownloadProvider(Application));
                Sync.RegisterAsyncAction(new FileContentDownloadProvider(Application));
                Sync.RegisterAsyncAction(new DeletedFileFromServerProvider(Application));
                Packages = new PackageRepository(Sync);
                Scenes = new SceneRepository(Sync);
                Articles = new ArticleRepository(Sync);
                Shop = new ShopService(Application, User, Sync, Packages, Scenes, Articles);
            }

            public string ScenePath(Scene scene) => Path.Combine(Application.ScenesFolderPath, scene.Id.ToString());

            public SynchronizationCompletedResults? Synchronize()
            {
                SynchronizationCompletedResults? result = null;
                Sync.Synchronize(x => result = x, (step, error) => throw new Exception(step + " " + Newtonsoft.Json.JsonConvert.SerializeObject(error)));
                return result;
            }
        }

        private readonly ServerFixture _server;

        public ServerTests(ServerFixture server)
        {
            _server = server;
        }

        private Device coach() => new Device(_server, "coach@example.com", "coach-password", 1);

        [Fact]
        public void TwoDevicesOfOneUserConvergeAndSceneFilesFollowTheScenes()
        {
            var first = coach();
            var second = coach();
            var scene = new Scene { Id = Guid.NewGuid(), Name = "Forecheck", Type = SceneType.Picture };
            File.WriteAllText(first.ScenePath(scene), "forecheck picture");
            first.Scenes.Add(scene);
            var package = new Package { Name = "Monday", Type = PackageType.Single };
            first.Packages.Add(package);
            first.Packages.UpdateSceneInPackage(package, new[] { new SceneInPackage { Scene = scene } });
            Assert.Equal(SynchronizationCompletedResults.Succesfull, first.Synchronize());

            Assert.Equal(SynchronizationCompletedResults.Succesfull, second.Synchronize());
            Assert.Equal("forecheck picture", File.ReadAllText(second.ScenePath(scene)));
            Assert.Equal(scene.Id, second.Packages.GetAllScenesInPackage(package).Single().Scene.Id);

            // A scene removed on one device goes, with its file, from the other.
            second.Scenes.Remove(scene);
            second.Synchronize();
            first.Synchronize();
            Assert.Empty(first.Packages.GetAllScenesInPackage(package));
            Assert.False(File.Exists(first.ScenePath(scene)));
            Assert.False(first.Sync.HasUnsynchronizedChanges());
        }

        [Fact]
        public void AFileUploadsAndDownloadsOverAnOlderOneWithProgress_AndAFailedDownloadLeavesNoFile()
        {
            var device = coach();
            var path = Path.Combine(device.Application.TemporaryFolderPath, "download");
            var url = _server.Address + "/files/" + Guid.NewGuid();
            File.WriteAllText(path, "forecheck picture");
            var progress = new List<(int, int)>();
            HTTPUtilities.CreateUploadFileRequestFromUrl(url, path, () => { }, (code, message) => throw new Exception(message), (done, size) => progress.Add((done, size))).Send();
            Assert.Equal((17, 17), progress.Last());

            File.WriteAllText(path, "an older, longer picture");
            progress.Clear();
            string downloaded = null;
            HTTPUtilities.CreateDownloadFileRequestFromUrl(url, path,
                x => downloaded = x, (code, message) => throw new Exception(message), (done, size) => progress.Add((done, size))).Send();
            Assert.Equal(path, downloaded);
            Assert.Equal("forecheck picture", File.ReadAllText(path));
            Assert.Equal((17, 17), progress.Last());

            var failure = 0;
            HTTPUtilities.CreateDownloadFileRequestFromUrl(_server.Address + "/files/" + Guid.NewGuid(), path + "2",
                x => { }, (code, message) => failure = code, null).Send();
            Assert.Equal(404, failure);
            Assert.False(File.Exists(path + "2"));
        }

        [Fact]
        public void AnArticleDownloadsIntoTheLocalPackages()
        {
            var device = coach();
            List<OneOf.OneOf<Article, ArticleGroup>> items = null;
            device.Shop.GetAvailableArticlesInOrganisation(1, x => items = x.ToList(), (code, message) => throw new Exception(message));
            Assert.Contains(items, x => x.IsT1 && x.AsT1.Uid == 0);
            var article = items.Single(x => x.IsT0).AsT0;

            Package package = null;
            device.Shop.DownloadArticle(article, x => package = x, (code, message) => throw new Exception(message));
            Assert.Equal(PackageType.DownlodablePackage, device.Packages.GetByUid(article.Uid).Type);
            var scene = device.Packages.GetAllScenesInPackage(package).Single().Scene;
            Assert.Equal(SceneFlags.Purchased, scene.Flags);
            Assert.True(File.Exists(device.ScenePath(scene)));
            Assert.Equal(article.LastUpdated, device.Articles.GetByUid(article.Uid).LastUpdated);
        }

        [Fact]
        public void APackageSharedByOneUserIsListedDownloadedAndDeletedByTheOther()
        {
            var sender = coach();
            var recipient = new Device(_server, "player@example.com", "player-password", 2);
            var archive = Path.Combine(sender.Application.TemporaryFolderPath, "Monday.zip");
            File.WriteAllText(archive, "package archive");
            new ShareService(sender.Application, sender.User).Share("player@example.com", archive, RecievedFileType.Package, () => { }, (code, message) => throw new Exception(message));

            var shares = new ShareService(recipient.Application, recipient.User);
            List<RecievedFile> files = null;
            shares.GetRecievedFiles(x => files = x.ToList(), (code, message) => throw new Exception(message));
            var file = files.Single(x => x.FileName == "Monday.zip");
            Assert.Equal(RecievedFileType.Package, file.FileType);
            var path = Path.Combine(recipient.Application.TemporaryFolderPath, file.FileName);
            shares.DownloadRecievedFile(file, path, () => { }, (code, message) => throw new Exception(message), null);
            Assert.Equal("package archive", File.ReadAllText(path));
            shares.DeleteRecievedFile(file, () => { }, (code, message) => throw new Exception(message));
            shares.GetRecievedFiles(x => files = x.ToList(), (code, message) => throw new Exception(message));
            Assert.DoesNotContain(files, x => x.Id == file.Id);
        }

        [Fact]
        public void InAppPurchaseStoreOnAndroidBuysOnlyWhatATestPaidAndConfirmsA409WithoutCompleting()
        {
            var device = coach();
            var platform = EngineLoop.Platform;
            EngineLoop.Platform = RuntimePlatform.Android;
            StoreStandIn.Reset();
            try
            {
                var store = new InAppPurchaseStore(new Warnings(), device.Shop, device.User, new Localizator());
                Assert.True(store.IsInitialized);
                var article = new Article { Uid = 102, GoogleId = "store.article.102" };
                var results = new List<string>();
                IInAppPurchaseStore.PurchaseFailed failed = (storeFailure, message) => results.Add("failed " + storeFailure);
                store.BuyArticle(article, null, () => results.Add("completed"), failed);
                Assert.Equal(new[] { "failed True" }, results);

                using (var client = new HttpClient())
                {
                    var payment = new HttpRequestMessage(HttpMethod.Post, _server.Address + "/test/payments")
                    {
                        Content = new StringContent("{\"email\":\"coach@example.com\",\"product\":\"package.102\"}", Encoding.UTF8, "application/json")
                    };
                    Assert.True(client.Send(payment).IsSuccessStatusCode);
                }
                StoreStandIn.ApproveNextPurchase();
                store.BuyArticle(article, null, () => results.Add("completed"), failed);
                StoreStandIn.ApproveNextPurchase();
                store.BuyArticle(article, null, () => results.Add("completed"), failed);
                Assert.Equal(new[] { "failed True", "completed" }, results);
                Assert.Equal(2, StoreStandIn.ConfirmedPurchases.Count);
            }
            finally
            {
                EngineLoop.Platform = platform;
            }
        }
    }
}
