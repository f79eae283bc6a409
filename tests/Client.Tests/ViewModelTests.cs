/*
 * Builds the application's dependency container for tests, swaps every dialog presenter for a
 * recording Dialogs object, and drives the view models through their commands against a shared
 * ServerFixture. AppContainer gives each app instance its own folders and, when given a user id,
 * fills UserSettings and opens that user's database before anything else runs; its helpers then
 * seed packages, scenes and teams through the repositories. View models receive
 * AppContainer.Navigate as their navigation callback, so a test reads Navigation and LastArgs to
 * see where a command went and feeds LastArgs into the next view's NavigateTo. Static EngineLoop
 * state (data path, platform, opened URLs) is set per test and restored where it changes.
 */
using CV.Localization;
using CV.MVVM;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using OneOf;
using SqliteExtensions.Synchronization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTALIA;
using TELTALIA.Coach;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using TELTALIA.ViewModels.Coach;
using TELTALIA.ViewModels.Shared;
using UnityEngine;
using UnityEngine.Purchasing.StandIn;
using UnityEngine.StandIn;
using Xunit;
using Mobile = TELTALIA.ViewModels.Mobile;
using Q = TELTALIA.Models.Queryable;

namespace Client.Tests
{
    /// <summary>Every presenter the view models use: records what is shown, says yes, types NextText.</summary>
    public class Dialogs : IWarningDialogPresenter, IOptionDialogPresenter, IProgressPresenter, ITextInputDialogPresenter, ICreatorPresenter, IImagePresenter, IPdfPresenter
    {
        /// <summary>
        /// Titles of warnings, option and text-input dialogs, plus file paths handed to the creator
        /// and image presenters, in the order they were shown.
        /// </summary>
        public List<string> Shown = new List<string>();
        /// <summary>
        /// Returned from every text-input dialog; set it before a command that asks for a name.
        /// </summary>
        public string NextText;
        void IWarningDialogPresenter.Show(string title, string message) => Shown.Add(title);
        void IWarningDialogPresenter.Show(string title, string message, Action onClose) => Shown.Add(title);
        void IWarningDialogPresenter.Close() { }
        /// <summary>
        /// The option dialog always confirms at once, so commands that ask before acting go
        /// straight on.
        /// </summary>
        public void Show(string title, string message, string yesText, string noText, Action onYes) { Shown.Add(title); onYes(); }
        void IProgressPresenter.Show(string title, string message) { }
        void IProgressPresenter.Close() { }
        /// <summary>
        /// Calls back synchronously with NextText, so a command that prompts for text finishes
        /// within its Execute call.
        /// </summary>
        public void Show(string title, Action<string> onTextEntered) { Shown.Add(title); onTextEntered(NextText); }
        void ICreatorPresenter.Show(string filePath) => Shown.Add(filePath);
        void IImagePresenter.Show(string filePath) => Shown.Add(filePath);
    }

    /// <summary>The app's container as App.Start builds it, with the presenters above, its own folders and, given a user id, that user's database.</summary>
    public class AppContainer : IDisposable
    {
        /// <summary>
        /// Built once in the constructor; Get resolves everything from it, so each registered
        /// service is shared within one container.
        /// </summary>
        public readonly ServiceProvider Services;
        /// <summary>
        /// One instance is registered behind every presenter interface below, so all dialogs land
        /// in the same Shown list.
        /// </summary>
        public readonly Dialogs Dialogs = new Dialogs();
        public readonly List<string> Navigation = new List<string>();
        /// <summary>
        /// Arguments of the most recent Navigate call.
        /// </summary>
        public object[] LastArgs;

        public AppContainer(string serverAddress, int userId = 0, string email = null, string password = null, UserRight right = UserRight.Player)
        {
            // A new folder per container under EngineLoop.PersistentDataPath keeps the temp and
            // scene files of two containers in one test apart.
            var folder = Path.Combine(EngineLoop.PersistentDataPath, Guid.NewGuid().ToString());
            var services = new ServiceCollection();
            services.AddSingleton<IHCVApplication>(new TestApplication { TemporaryFolderPath = Path.Combine(folder, "Temp"), ScenesFolderPath = Path.Combine(folder, "Scenes"), ServerAddress = serverAddress });
            services.AddCommon();
            services.AddViewModels();
            services.AddSingleton<IWarningDialogPresenter>(Dialogs);
            services.AddSingleton<IOptionDialogPresenter>(Dialogs);
            services.AddSingleton<IProgressPresenter>(Dialogs);
            services.AddSingleton<ITextInputDialogPresenter>(Dialogs);
            services.AddSingleton<ICreatorPresenter>(Dialogs);
            services.AddSingleton<IImagePresenter>(Dialogs);
            services.AddSingleton<IPdfPresenter>(Dialogs);
            // Validated on build: every registered view model can be made.
            Services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
            // Runs before any file is written into the scenes folder or any database is opened.
            Get<ApplicationFilesSetup>().Setup();
            // English is loaded so assertions can compare with English dialog titles and messages.
            Get<Localizator>().LoadTranslation("en");
            // A container built without a user id stays logged out; login and registration tests
            // start that way.
            if (userId != 0)
            {
                var user = Get<UserSettings>();
                user.Email = email;
                user.Password = password;
                user.UserRight = right;
                user.UserId = userId;
                // The user's database is set up only after UserSettings holds the user, and the
                // configuration is loaded after that.
                Get<IDataAccessSetup>().SetupDatabaseForUser(userId);
                Get<ConfigurationService>().LoadApplicationConfiguration();
            }
        }

        public T Get<T>() => Services.GetRequiredService<T>();

        /// <summary>
        /// Passed to view models as their navigation callback; it only records the request, so no
        /// view actually opens.
        /// </summary>
        public void Navigate(string viewName, object[] args)
        {
            Navigation.Add(viewName);
            LastArgs = args;
        }

        /// <summary>
        /// Stores a package and, when a group is given, links it into that group.
        /// </summary>
        public Package AddPackage(string name, PackageType type, Package group = null)
        {
            var package = new Package { Name = name, Type = type };
            Get<IPackageRepository>().Add(package);
            if (group != null) Get<IPackageRepository>().AddPackageToGroup(group, package);
            return package;
        }

        public Scene AddScene(string name, SceneFlags flags = SceneFlags.None)
        {
            var scene = new Scene { Id = Guid.NewGuid(), Name = name, Type = SceneType.Picture, Flags = flags };
            // The scene file is named by the scene's id and holds the scene name as text; it is
            // written before the scene is stored.
            File.WriteAllText(Path.Combine(Get<IHCVApplication>().ScenesFolderPath, scene.Id.ToString()), name);
            Get<ISceneRepository>().Add(scene);
            return scene;
        }

        /// <summary>An original team with one line: the player in goal.</summary>
        public Team AddTeam(string playerName)
        {
            var player = new Player { Name = playerName };
            Get<IPlayerRepository>().Add(player);
            var id = Guid.NewGuid().ToString();
            var sync = Get<SynchronizationService>();
            // Rows go straight through SynchronizationService, so they are logged like any other
            // write. The team is its own original: original_team_id equals id.
            sync.Insert(new Q.Team { id = id, original_team_id = id });
            sync.Insert(new Q.PlayerInTeam { player_id = player.Id.ToString(), team_id = id });
            sync.Insert(new Q.Line { id = Guid.NewGuid().ToString(), team_id = id, goaltender = player.Id.ToString() });
            // Reads the team back through its repository, so the caller gets the same model the
            // view models load.
            return Get<ITeamRepository>().GetById(new Guid(id));
        }

        public void Dispose()
        {
            // Disposes the container's SQLite connection so the user database is closed before the
            // test removes its folder.
            Get<SqliteConnection>().Dispose();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection do not run in parallel; these tests all change the static
    /// EngineLoop state.
    /// </summary>
    [Collection("UnityEngine stand-in")]
    public class ViewModelTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// A fresh temporary folder per test; the constructor points EngineLoop.PersistentDataPath
        /// at it, so every container's folders and user database end up inside it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ViewModelTests", Guid.NewGuid().ToString());

        public ViewModelTests(ServerFixture server)
        {
            _server = server;
            EngineLoop.PersistentDataPath = _folder;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep database files open; clearing the pools lets the
            // folder with the user databases be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Logged-in container for user id 1 with the given right, Player by default.
        /// </summary>
        private AppContainer coach(UserRight right = UserRight.Player) => new AppContainer(_server.Address, 1, "coach@example.com", "coach-password", right);

        [Fact]
        public void ADroppedSceneGoesIntoASinglePackageNotAGroup_AndADroppedTeamBecomesThePackagesTeam()
        {
            using (var app = coach())
            {
                var packages = app.Get<IPackageRepository>();
                var single = app.AddPackage("Monday", PackageType.Single);
                var group = app.AddPackage("Week", PackageType.Group);
                var inGroup = app.AddPackage("Tuesday", PackageType.Single, group);
                app.AddPackage("Sub", PackageType.Group, group);
                var scene = app.AddScene("Forecheck");

                var browser = app.Get<PackageBrowserViewModel>();
                browser.NavigateTo(app.Navigate);
                // Only top-level packages are listed: "Tuesday" and "Sub" sit inside the group and
                // do not appear.
                var items = browser.Packages.ToDictionary(x => x.Package.Name);
                Assert.Equal(new[] { "Monday", "Week" }, items.Keys);
                // A group cannot take a scene directly; the single package can.
                Assert.False(items["Week"].AddSceneCommand.CanExecute(scene));
                items["Monday"].AddSceneCommand.Execute(scene);

                var groupView = app.Get<PackageGroupViewModel>();
                groupView.NavigateTo(app.Navigate, group);
                var rows = groupView.Packages.ToDictionary(x => x.Package.Name);
                // Inside a group the rule is the same: the nested group refuses the scene and the
                // single package takes it.
                Assert.False(rows["Sub"].AddSceneCommand.CanExecute(scene));
                rows["Tuesday"].AddSceneCommand.Execute(scene);
                Assert.Equal(scene.Id, packages.GetAllScenesInPackage(single).Single().Scene.Id);
                Assert.Equal(scene.Id, packages.GetAllScenesInPackage(inGroup).Single().Scene.Id);

                var team = app.AddTeam("Goalie");
                // A team, too, can only go into a single package, where it becomes the package's
                // TeamId.
                Assert.False(items["Week"].AddTeamCommand.CanExecute(team));
                items["Monday"].AddTeamCommand.Execute(team);
                Assert.Equal(team.Id, packages.GetById(single.Id).TeamId);

                var details = app.Get<TELTALIA.ViewModels.Shared.PackageDetailsViewModel>();
                details.NavigateTo(app.Navigate, packages.GetById(single.Id));
                // The package's players come from its team, here the goalie of AddTeam's only
                // line.
                Assert.Equal("Goalie", details.PlayersInSelectedPackage.Single().Name);
                details.SelectedSceneInPackage = details.ScenesInSelectedPackage.Single();
                details.OpenPreviewCommand.Execute(null);
                // The preview hands a path ending in the scene's id to a presenter, and Dialogs
                // records it last.
                Assert.EndsWith(scene.Id.ToString(), app.Dialogs.Shown.Last());
            }
        }

        [Fact]
        public void APackageIsCreatedInAGroupByACoachRegisteredInTheCoachEdition_WhoAtTheLimitIsSentToTheLicenceWindow_WhereBuyOpensThePricingPage()
        {
            // No user id: the container starts logged out, and the registration below creates and
            // logs in the user.
            using (var app = new AppContainer(_server.Address))
            {
                var login = app.Get<LoginViewModel>();
                login.NavigateTo(app.Navigate, null);
                login.Email = "new-coach@example.com";
                login.Password = login.ConfirmPassword = "new-password";
                login.RegisterCommand.Execute(null);
                var group = app.AddPackage("Week", PackageType.Group);
                var groupView = app.Get<PackageGroupViewModel>();
                groupView.NavigateTo(app.Navigate, group);
                app.Dialogs.NextText = "Drills";
                // The command asks for a name, Dialogs answers with NextText, and the package is
                // created inside the group.
                groupView.CreatePackageCommand.Execute(null);
                Assert.Equal("Drills", groupView.Packages.Single().Package.Name);
                Assert.Equal("Drills", app.Get<IPackageRepository>().GetPackagesInGroup(group).Single().Name);

                app.AddPackage("Two", PackageType.Single);
                app.AddPackage("Three", PackageType.Single);
                var dialogs = app.Dialogs.Shown.Count;
                // With three packages created, a fourth is refused: the command navigates to the
                // licence window, passing the exceeded-limit message as its first argument, and
                // the count stays at three.
                groupView.CreatePackageCommand.Execute(null);
                Assert.Equal("PurchuaseCoachLicenseWindow", app.Navigation.Last());
                Assert.Equal(app.Get<Localizator>().GetTranslationByKey("Sales_Screen_Exceeded_Number_Of_Allowed_Packages"), app.LastArgs[0]);
                Assert.Equal(3, app.Get<IPackageRepository>().GetCreatedPackageCount());

                var licence = app.Get<PurchuaseCoachLicenseViewModel>();
                // The licence view is opened with the arguments the refused command passed.
                licence.NavigateTo(app.Navigate, app.LastArgs);
                licence.GoToLearnMorePageCommand.Execute(null);
                licence.BuyCommand.Execute(null);
                Assert.Equal("https://vendor.example/pricing/", EngineLoop.OpenedUrls.Last());
                // Neither the learn-more nor the buy command shows a dialog.
                Assert.Equal(dialogs, app.Dialogs.Shown.Count);
            }
        }

        [Fact]
        public void AnExistingPackageIsAddedToAGroup_AndTheGroupIsRenamedAndDeleted()
        {
            using (var app = coach())
            {
                var packages = app.Get<IPackageRepository>();
                var group = app.AddPackage("Week", PackageType.Group);
                var loose = app.AddPackage("Loose", PackageType.Single);
                var groupView = app.Get<PackageGroupViewModel>();
                groupView.NavigateTo(app.Navigate, group);

                var addView = app.Get<AddPackageToGroupViewModel>();
                addView.NavigateTo(app.Navigate, group);
                // Only the package outside any group is offered; the group itself is not.
                Assert.Equal("Loose", addView.Packages.Single().Name);
                // Adding is disabled until a package is selected.
                Assert.False(addView.AddPackageCommand.CanExecute(null));
                addView.SelectedPackage = addView.Packages.Single();
                addView.AddPackageCommand.Execute(null);
                Assert.Equal("AnyView", app.Navigation.Last());
                // The group view opened before the add shows the new member without being opened
                // again.
                Assert.Equal(loose.Id, groupView.Packages.Single().Package.Id);
                Assert.Equal(group.Id, packages.GetById(loose.Id).GroupId);

                group.Name = "Renamed";
                // The repository returns the new name right after the property is set, with no
                // Update call.
                Assert.Equal("Renamed", packages.GetById(group.Id).Name);
                groupView.DeleteCommand.Execute(null);
                Assert.Equal("PackageBrowser", app.Navigation.Last());
                Assert.Null(packages.GetById(group.Id));
                // Deleting the group leaves its member package in place with its GroupId cleared.
                Assert.Null(packages.GetById(loose.Id).GroupId);
            }
        }

        [Fact]
        public void EditLevelsSaveAddsRenamesAndRemoves()
        {
            using (var app = coach())
            {
                var levels = app.Get<LevelRepository>();
                levels.Add(new Level { Name = "Beginner", CanBeRemoved = true, CanBeRenamed = true });
                levels.Add(new Level { Name = "Expert", CanBeRemoved = true, CanBeRenamed = true });
                var view = app.Get<EditLevelsViewModel>();
                view.NavigateTo(app.Navigate);
                // Removal is disabled when no level is passed.
                Assert.False(view.RemoveLevelCommand.CanExecute(null));
                view.AddLevelCommand.Execute(null);
                view.Levels.Last().Name = "Pro";
                view.Levels.First().Name = "Novice";
                // Removes the second of Beginner, Expert and the new level, so "Expert" goes;
                // nothing reaches the repository before Save.
                view.RemoveLevelCommand.Execute(view.Levels[1]);
                view.SaveCommand.Execute(null);
                Assert.Equal(new[] { "Novice", "Pro" }, levels.GetAll().Select(x => x.Name));
                // Save navigates exactly once.
                Assert.Equal("AnyView", app.Navigation.Single());
            }
        }

        [Fact]
        public void TheExpiredCoachsLicencePurchaseOpensThePricingPageWithoutAStore_AndEndsUnpaidOnAndroid()
        {
            // EngineLoop.Platform is static, so it is saved here and restored in finally even when
            // an assertion fails.
            var platform = EngineLoop.Platform;
            try
            {
                foreach (var onPlatform in new[] { RuntimePlatform.LinuxPlayer, RuntimePlatform.Android })
                {
                    EngineLoop.Platform = onPlatform;
                    // The store's recorded state is reset so each platform starts with no
                    // purchases.
                    StoreStandIn.Reset();
                    // Only URLs opened during this pass are compared below.
                    var urls = EngineLoop.OpenedUrls.Count;
                    using (var app = coach(UserRight.ExpiredCoach))
                    {
                        var view = app.Get<PurchuaseCoachLicenseViewModel>();
                        view.NavigateTo(app.Navigate);
                        // Buy is disabled for the expired coach, yet both commands are still
                        // executed to show what each platform does.
                        Assert.False(view.BuyCommand.CanExecute(null));
                        view.GoToLearnMorePageCommand.Execute(null);
                        view.BuyCommand.Execute(null);

                        Assert.Empty(app.Navigation);
                        // The in-app store is initialized only on Android.
                        Assert.Equal(onPlatform == RuntimePlatform.Android, app.Get<IInAppPurchaseStore>().IsInitialized);
                        // On the desktop player exactly one URL, the pricing page, is opened; on
                        // Android none is.
                        Assert.Equal(onPlatform == RuntimePlatform.Android ? new string[0] : new[] { "https://vendor.example/pricing/" }, EngineLoop.OpenedUrls.Skip(urls));
                        Assert.Empty(StoreStandIn.ConfirmedPurchases);
                        // The user's right is unchanged because no purchase was confirmed.
                        Assert.Equal(UserRight.ExpiredCoach, app.Get<IUSerSettings>().UserRight);
                    }
                }
            }
            finally
            {
                EngineLoop.Platform = platform;
            }
        }

        [Fact]
        public void ThePortalListsAnOrganisationsArticlesWithTheirStatus_OpensAGroupAndGoesBack_AndADownloadMakesOneDownloaded()
        {
            using (var app = coach())
            {
                var member = new MemberInOrganisation { OrganisationUid = 1 };
                app.Get<UserSettings>().Organisations = new List<MemberInOrganisation> { member };
                // The local copy of article 201 is dated 2000, so the portal reports it as having
                // an update.
                app.Get<IArticleRepository>().Add(new Article { Uid = 201, LastUpdated = new DateTime(2000, 1, 1) });
                var portal = app.Get<Mobile.PortalViewModel>();
                portal.NavigateTo(app.Navigate);
                portal.SelectedOrganisation = member;

                // Formats each portal item: an article as "uid status", a group by its name.
                Func<string> list = () => string.Join(", ", portal.Articles.Select(x => x.Match(a => a.Article.Uid + " " + a.Status, g => g.Name)));
                Assert.Equal("201 HasUpdate, Packages of the portal, Defence", list());
                // Opening a group replaces the list with the group's articles.
                portal.ShowDetailsCommand.Execute(portal.Articles.Single(x => x.IsT1 && x.AsT1.Name == "Defence"));
                Assert.Equal("202 ReadyToDwonload", list());

                // Opening an article navigates to the package details view, passing the article as
                // arguments.
                portal.ShowDetailsCommand.Execute(portal.Articles.Single());
                Assert.Equal("PackageDetails", app.Navigation.Single());
                var details = app.Get<Mobile.PackageDetailsViewModel>();
                details.NavigateTo(app.Navigate, app.LastArgs);
                // No local package exists yet; the name shown comes from the article.
                Assert.Null(details.SelectedPackage);
                Assert.Equal("Club defensive zone", details.PackageName);
                details.DownloadArticleCommand.Execute(null);
                Assert.Equal("Box coverage", details.ScenesInSelectedPackage.Single().Scene.Name);
                // After the download its scene is listed and downloading is disabled.
                Assert.False(details.DownloadArticleCommand.CanExecute(null));

                portal.BackToOrganisationListCommand.Execute(null);
                Assert.Equal("201 HasUpdate, Packages of the portal, Defence", list());
                portal.ShowDetailsCommand.Execute(portal.Articles.Last());
                // The same article now shows as downloaded in the group's list.
                Assert.Equal("202 Downloaded", list());
            }
        }

        [Fact]
        public void ALoginWithTheStandInsAccountSetsUpTheUsersDatabaseAndSynchronizesOnce_AndAMismatchedNewPasswordIsWarned()
        {
            using (var app = new AppContainer(_server.Address))
            {
                ((TestApplication)app.Get<IHCVApplication>()).MobileVersion = true;
                var main = app.Get<MainViewModel>();
                main.NavigateTo(app.Navigate);
                // With no logged-in user the main view sends the app to the login view.
                Assert.Equal("LoginView", app.Navigation.Single());

                var login = app.Get<LoginViewModel>();
                login.NavigateTo(app.Navigate, null);
                login.Email = "player@example.com";
                login.Password = "wrong";
                login.LoginCommand.Execute(null);
                Assert.Equal("Login failed", app.Dialogs.Shown.Single());
                // A refused login shows one warning and leaves the database closed.
                Assert.False(app.Get<IDataAccessSetup>().IsDatabaseSetup);

                login.Password = "player-password";
                login.LoginCommand.Execute(null);
                Assert.Equal("AnyView", app.Navigation.Last());
                Assert.True(app.Get<IDataAccessSetup>().IsDatabaseSetup);
                // The database file is named after the user id the server returns, here 2.
                Assert.True(File.Exists(Path.Combine(_folder, "User2.db")));
                var saved = new UserSettings();
                // A new UserSettings reads the saved login, proving the user was persisted.
                saved.LoadLogedInUser();
                Assert.Equal(2, saved.UserId);
                Assert.Equal(UserRight.Player, saved.UserRight);
                using (var command = app.Get<SqliteConnection>().CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM SynchronizationLog";
                    // Exactly one SynchronizationLog row: the login ran a single synchronization.
                    Assert.Equal(1L, command.ExecuteScalar());
                }
                // Changes from another device of the user are cleared by one synchronization.
                var other = new ServerTests.Device(_server, "player@example.com", "player-password", 2);
                other.Packages.Add(new Package { Name = "Elsewhere", Type = PackageType.Single });
                other.Synchronize();
                // A package uploaded by another device of the same user is seen on the server and
                // raises HasNewChanges.
                app.Get<SynchronizationService>().CheckForServerChanges();
                Assert.True(main.HasNewChanges);
                // One synchronization pulls the change and clears the flag.
                main.SynchronizeCommand.Execute(null);
                Assert.False(main.HasNewChanges);

                var settings = app.Get<SettingsViewModel>();
                settings.NavigateTo(app.Navigate);
                settings.Password = "player-password";
                settings.NewPassword = "new-password";
                settings.ConfirmPassword = "other-password";
                settings.ChangePasswordCommand.Execute(null);
                // The password change stops at the mismatch with a warning message.
                Assert.Equal("The passwords do not match.", settings.WarningMessage);
            }
        }

        [Fact]
        public void TheFileBrowsersDeleteHidesAPurchasedSceneAndRemovesAnother()
        {
            using (var app = coach())
            {
                var purchased = app.AddScene("Bought", SceneFlags.Purchased);
                var own = app.AddScene("Own");
                var browser = app.Get<Mobile.FileBrowserViewModel>();
                // Both scenes are listed at first.
                browser.NavigateTo(app.Navigate, true);
                Assert.Equal(2, browser.Scenes.Count);

                foreach (var scene in browser.Scenes.ToList())
                {
                    browser.SelectedScene = scene;
                    browser.DeleteSceneCommand.Execute(null);
                }
                Assert.Empty(browser.Scenes);
                // The purchased scene is kept but hidden; the own scene is deleted outright.
                Assert.True(app.Get<ISceneRepository>().GetAll().Single().IsHidden);
                Assert.Equal(purchased.Id, app.Get<ISceneRepository>().GetAll().Single().Id);
                browser.NavigateTo(app.Navigate, true);
                // Hidden scenes stay out of the list when the browser is opened again.
                Assert.Empty(browser.Scenes);
            }
        }

        [Fact]
        public void ASharedPackageIsListedAndDownloaded_ThenItsDetailsShowTheArchivesLineUp_AndTheMessageIsDeleted()
        {
            using (var sender = coach())
            using (var recipient = new AppContainer(_server.Address, 2, "player@example.com", "player-password"))
            {
                var package = sender.AddPackage("Monday", PackageType.Single);
                sender.Get<IPackageRepository>().UpdateSceneInPackage(package, new[] { new SceneInPackage { Scene = sender.AddScene("Forecheck") } });
                package.TeamId = sender.AddTeam("Goalie").Id;
                sender.Get<IPackageRepository>().Update(package);
                var share = sender.Get<ShareViewModel>();
                share.NavigateTo(sender.Navigate, package);
                share.Email = "player@example.com";
                share.ShareCommand.Execute(null);
                // A successful share navigates once.
                Assert.Equal("AnyView", sender.Navigation.Single());
                // Sharing a scene goes through the same view, opened with a scene instead of a
                // package.
                share.NavigateTo(sender.Navigate, sender.AddScene("Breakout 2.0"));
                share.Email = "player@example.com";
                share.ShareCommand.Execute(null);

                var messages = recipient.Get<Mobile.MessagesViewModel>();
                messages.NavigateTo(null, null);
                // A shared package arrives as a message whose file is named after the package with
                // a .zip extension.
                var message = messages.Messages.Single(x => x.File.FileName == "Monday.zip");
                Assert.Equal(RecievedFileType.Package, message.File.FileType);
                messages.DownloadCommand.Execute(message);
                // The info message shows the file name in upper case.
                Assert.Equal("The file MONDAY.ZIP is now in your filelist.", messages.InfoMessage);
                // A scene keeps its whole name, and a second download of it ends as the first.
                var sceneMessage = messages.Messages.Single(x => x.File.FileName == "Breakout 2.0");
                messages.DownloadCommand.Execute(sceneMessage);
                messages.DownloadCommand.Execute(sceneMessage);
                // After the second download the view is no longer waiting on the server.
                Assert.False(messages.ConnectingToServer);
                Assert.Equal("The file BREAKOUT 2.0 is now in your filelist.", messages.InfoMessage);
                // Downloading the scene twice still leaves a single scene.
                Assert.Equal("Breakout 2.0", recipient.Get<ISceneRepository>().GetAll().Single().Name);

                var received = recipient.Get<RecievedPackageBrowserViewModel>();
                received.NavigateTo(recipient.Navigate);
                // Only the package appears among the received files.
                received.ShowDetailsCommand.Execute(received.RecievedFiles.Single());
                var details = recipient.Get<Mobile.PackageDetailsViewModel>();
                details.NavigateTo(recipient.Navigate, recipient.LastArgs);
                Assert.Equal("Forecheck", details.ScenesInSelectedPackage.Single().Scene.Name);
                // The details come from the shared archive: its scene, the team's one line and
                // that line's player.
                Assert.Single(details.LinesInSelectedPackage);
                Assert.Equal("Goalie", details.PlayersInSelectedPackage.Single().Name);

                // Delete is disabled until a message is checked.
                Assert.False(messages.DeleteCommand.CanExecute(null));
                message.IsChecked = true;
                Assert.True(messages.DeleteCommand.CanExecute(null));
                messages.DeleteCommand.Execute(null);
                Assert.DoesNotContain(messages.Messages, x => x.File.Id == message.File.Id);
            }
        }
    }
}
