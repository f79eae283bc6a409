/*
 * Runs both editions of the client end to end and checks which views fill the named containers.
 * Each test starts the mobile or coach edition through StandInPlayer, logs in through the login
 * modal, then clicks buttons, sets text and selections, and makes its assertions. The constructor
 * resets the engine loop, points persistent data at a fresh temporary folder and points the player
 * at the fixture's server. Dispose quits the loop, clears SQLite pools and deletes that folder.
 * The helpers share _view, which start sets, so start must run before any lookup. Every
 * interaction is followed by engine frames so that work can settle before assertions.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using Path = System.IO.Path;
using NoesisUnity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTALIA;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;
using TELTALIA.Views.Coach;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Mobile = TELTALIA.Views.Mobile;
using CV.MVVM;
using NoesisExtensions.Utilities;

namespace Client.Tests
{
    /// <summary>
    /// Both editions started as the Player starts them (App.Start in the stand-in engine loop), with
    /// the backend replacement, and used through the Noesis stand-in as a user would.
    /// </summary>
    [Collection("UnityEngine stand-in")]
    public class ViewTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder from the
        /// Guid, and its database and scene files never meet another test's.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ViewTests", Guid.NewGuid().ToString());
        /// <summary>
        /// Stays null until start runs, so named and logIn throw NullReferenceException if they are
        /// called before start.
        /// </summary>
        private NoesisView _view;

        /// <summary>
        /// Quit comes before Reset so that an app still running from an earlier test in the
        /// collection is ended. PersistentDataPath must be set before start so the app writes into
        /// _folder.
        /// </summary>
        public ViewTests(ServerFixture server)
        {
            EngineLoop.Platform = RuntimePlatform.LinuxPlayer;
            EngineLoop.Quit();
            EngineLoop.Reset();
            EngineLoop.PersistentDataPath = _folder;
            // The address comes from the class fixture, so every test in the class talks to the
            // same server.
            StandInPlayer.Player.SetServer(server.Address);
        }

        /// <summary>
        /// Pooled SQLite connections can keep the database file open, so the pools are cleared
        /// before the recursive delete of the folder.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.Quit();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        private void start(bool mobileVersion)
        {
            // Returns the root view that all later lookups search, and the frames let the startup
            // screen settle first.
            _view = StandInPlayer.Player.Start(mobileVersion);
            frames();
        }

        /// <summary>Enough frames for storyboards and scheduled tasks to finish.</summary>
        private static void frames()
        {
            // The count of four is fixed, so an animation or task that needs more frames would
            // still be running when the assertions are made.
            for (int i = 0; i < 4; i++)
            {
                EngineLoop.Frame();
            }
        }

        /// <summary>
        /// GetRequiredService throws when a type is not registered, so a missing registration fails
        /// the test instead of yielding null.
        /// </summary>
        private static T get<T>() => ServiceLocator.Instance.Container.GetRequiredService<T>();

        /// <summary>A named element of the root view or of its main view.</summary>
        private T named<T>(string name) where T : class
        {
            // Searches the root content's name scope first, then the element named Main. If Main
            // is missing, the cast gives null and FindName throws. If the element is found but has
            // the wrong type, as T gives null.
            return (_view.Content.FindName(name) ?? ((FrameworkElement)_view.Content.FindName("Main")).FindName(name)) as T;
        }

        /// <summary>
        /// Lazy, depth-first, pre-order walk that includes the element itself. For a Border holding
        /// a Button that holds a TextBlock, it yields Border, Button, TextBlock. It reflects the
        /// visual tree at the moment of enumeration.
        /// </summary>
        private static IEnumerable<DependencyObject> tree(DependencyObject element)
        {
            yield return element;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foreach (var descendant in tree(VisualTreeHelper.GetChild(element, i)))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Single throws on zero or on several matches, so the match must be unique among visible
        /// elements in scope. Hidden duplicates, such as those in collapsed panels, are ignored.
        /// </summary>
        private static T visible<T>(DependencyObject scope, Func<T, bool> match) where T : UIElement
        {
            return tree(scope).OfType<T>().Single(x => x.IsVisible && match(x));
        }

        private static void click(DependencyObject scope, string content)
        {
            // Equals compares Content with the string, so only buttons whose content is that exact
            // string can match.
            visible<ButtonBase>(scope, x => Equals(x.Content, content)).PerformClick();
            frames();
        }

        private static void click(object button)
        {
            ((ButtonBase)button).PerformClick();
            // Frames run after the click so that navigation and storyboards finish before the
            // caller asserts.
            frames();
        }

        private static bool isVisible(object element) => ((UIElement)element).IsVisible;

        /// <summary>
        /// The login view must be the modal's child. LoginContainer must hold exactly one visible
        /// TextBox, which receives the email. With signsIn false, the modal is expected to stay
        /// open.
        /// </summary>
        private Mobile.LoginView logIn(string email, string password, bool signsIn = true)
        {
            var login = Assert.IsType<Mobile.LoginView>(named<Border>("ModalContainer").Child);
            visible<TextBox>((DependencyObject)login.FindName("LoginContainer"), x => true).Text = email;
            ((PasswordBox)login.FindName("PasswordInput")).Password = password;
            click(login, "Log in");
            Assert.Equal(signsIn, named<Border>("ModalContainer").Child == null);
            return login;
        }

        [Fact]
        public void MobileLogsInThroughLoginView_AndSwitchesTheTabsAndThePackageSubTabs()
        {
            // The mobile edition opens on the login modal, whose register and login panels swap
            // visibility.
            start(true);
            var login = Assert.IsType<Mobile.LoginView>(named<Border>("ModalContainer").Child);
            click(login, "Register");
            Assert.True(isVisible(login.FindName("RegisterContainer")));
            Assert.False(isVisible(login.FindName("LoginContainer")));
            ((PasswordBox)login.FindName("PasswordInput")).Password = "typed";
            // A password typed in the login box appears in the register box, so the two fields
            // share one value.
            Assert.Equal("typed", ((PasswordBox)login.FindName("PasswordRegisterInput")).Password);
            click(login, "Back");
            Assert.True(isVisible(login.FindName("LoginContainer")));

            logIn("player@example.com", "player-password");
            var tabs = named<Border>("PartialViewContainer");
            // After login, the tabs container opens on the file browser.
            Assert.IsType<Mobile.FileBrowserView>(tabs.Child);
            click(named<object>("MessagesButton"));
            Assert.IsType<Mobile.MessagesView>(tabs.Child);
            click(named<object>("PackagesButton"));
            var packages = Assert.IsType<Mobile.PackagesView>(tabs.Child);
            var subTabs = (Border)packages.FindName("SubViewContainer");
            // The packages tab opens its sub-tabs on the article browser.
            Assert.IsType<Mobile.ArticleBrowserView>(subTabs.Child);
            click(packages.FindName("RecievedPackagesRadioButton"));
            Assert.IsType<Mobile.RecievedPackageBrowserView>(subTabs.Child);
            click(packages.FindName("PortalRadioButton"));
            Assert.IsType<Mobile.PortalView>(subTabs.Child);
            click(named<object>("SettingsButton"));
            Assert.IsType<Mobile.SettingsView>(tabs.Child);
            click(named<object>("PackagesButton"));
            // Returning to Packages reuses the same view instance, and it keeps the last sub-tab
            // chosen (Portal) rather than resetting it.
            Assert.Same(packages, tabs.Child);
            Assert.IsType<Mobile.PortalView>(subTabs.Child);
            click(packages.FindName("FreePackagesRadioButton"));
            Assert.IsType<Mobile.ArticleBrowserView>(subTabs.Child);
            // A downloaded article's details show its package until one of its scenes is selected.
            click(tree(VisualTreeHelper.GetParent(visible<TextBlock>((DependencyObject)subTabs.Child, x => x.Text == "Club warm-up"))).OfType<Button>().Single());
            // The article row's button is the only Button under the parent of the title text.
            // Clicking it replaces the whole tabs content with the package details.
            var details = Assert.IsType<Mobile.PackageDetailsView>(tabs.Child);
            click(details, "Download");
            Assert.True(isVisible(details.FindName("PackageContainer")));
            ((ListBox)details.FindName("SceneList")).SelectedIndex = 0;
            // Selecting the first scene swaps the package container for the scene details.
            Assert.True(isVisible(details.FindName("SceneDetailsContainer")));
            Assert.False(isVisible(details.FindName("PackageContainer")));
            click(named<object>("FileBrowserButton"));
            Assert.IsType<Mobile.FileBrowserView>(tabs.Child);
        }

        [Fact]
        public void SettingsViewShowsTheWarningOnlyWhenThereIsOne_AndLogsOut()
        {
            // The Settings test logs in as the player and checks the warning text and logging out.
            start(true);
            logIn("player@example.com", "player-password");
            click(named<object>("SettingsButton"));
            var settings = Assert.IsType<Mobile.SettingsView>(named<Border>("PartialViewContainer").Child);
            var warning = (TextBlock)settings.FindName("WarningMessageTextBlock");
            Assert.False(warning.IsVisible);
            // The placeholder shows one asterisk per character of the stored password: 15
            // asterisks for the 15-character password used at login.
            Assert.Equal(new string('*', "player-password".Length), ((TextBox)settings.FindName("PasswordPlaceholder")).Text);

            ((PasswordBox)settings.FindName("NewPasswordBox")).Password = "new-password";
            ((PasswordBox)settings.FindName("ConfirmPasswordBox")).Password = "other-password";
            // A new password and a confirmation that differ make the warning visible with some
            // text.
            click(settings, "Change password");
            Assert.True(warning.IsVisible);
            Assert.NotEqual("", warning.Text);

            click(named<object>("FileBrowserButton"));
            click(named<object>("SettingsButton"));
            // The same settings view is shown again, yet leaving and coming back hides the
            // warning.
            Assert.False(warning.IsVisible);

            click(settings, "Log out");
            // Logging out reopens the login modal and resets the stored user id to 0.
            Assert.IsType<Mobile.LoginView>(named<Border>("ModalContainer").Child);
            Assert.Equal(0, get<IUSerSettings>().UserId);
        }

        [Fact]
        public void CoachOpensAGroup_AddsAPackageThroughTheWindow_AndEditsThePackagesScenesOfEachType()
        {
            // The coach edition opens on PackageView. The packages and scenes below are added
            // straight to the repositories after login, so the panel must load them when it is
            // opened.
            start(false);
            logIn("coach@example.com", "coach-password");
            var packageView = Assert.IsType<PackageView>(named<Border>("PartialViewContainer").Child);
            var repository = get<IPackageRepository>();
            var group = new Package { Name = "Week", Type = PackageType.Group };
            var single = new Package { Name = "Monday", Type = PackageType.Single };
            repository.Add(group);
            repository.Add(single);
            var scene = new Scene { Id = Guid.NewGuid(), Name = "Forecheck", Type = SceneType.Picture };
            // The scene's file is written in the scenes folder under the scene's Id, so the editor
            // finds a preview for this picture scene.
            File.WriteAllBytes(Path.Combine(get<IHCVApplication>().ScenesFolderPath, scene.Id.ToString()), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            get<ISceneRepository>().Add(scene);
            // AddSceneToPackage builds the new list from the current one, so every addition reads
            // GetAllScenesInPackage again. The later edits rely on indices 0, 1 and 2 being the
            // picture, the video and the animation.
            repository.UpdateSceneInPackage(single, PackageHelper.AddSceneToPackage(scene, single, repository.GetAllScenesInPackage(single)));
            foreach (var other in new[] { new Scene { Id = Guid.NewGuid(), Name = "Breakout clip", Type = SceneType.Video }, new Scene { Id = Guid.NewGuid(), Name = "Cycle", Type = SceneType.Animation } })
            {
                // These two scenes get no files, so the editor has no preview for them.
                get<ISceneRepository>().Add(other);
                repository.UpdateSceneInPackage(single, PackageHelper.AddSceneToPackage(other, single, repository.GetAllScenesInPackage(single)));
            }

            // The package panel opens on the package list.
            click(packageView.FindName("PackageButton"));
            var browser = (PackageBrowserView)packageView.FindName("BrowserView");
            Assert.True(browser.IsVisible);
            Assert.False(isVisible(packageView.FindName("DetailsView")));
            Assert.False(isVisible(packageView.FindName("ArticleBrowserView")));

            // A group, and an existing package added to it through the window.
            click(browser, "Week");
            var groupView = (PackageGroupView)browser.FindName("PackageGroupView");
            Assert.True(groupView.IsVisible);
            // The new group starts with no package rows.
            Assert.Empty(tree((DependencyObject)groupView.FindName("PackageList")).OfType<Button>());
            click(groupView, "Add");
            var window = Assert.IsType<AddPackageToGroupWindow>(named<Border>("WindowContainer").Child);
            // The window's list is shown instead of its empty text, because the Monday package
            // exists.
            Assert.False(isVisible(window.FindName("EmptyListText")));
            Assert.True(isVisible(window.FindName("PackageList")));
            ((ListBox)window.FindName("PackageList")).SelectedIndex = 0;
            click(window, "Add");
            Assert.Null(named<Border>("WindowContainer").Child);
            // Only Buttons named Grid count as package rows, and the group now holds just Monday.
            Assert.Equal(new object[] { "Monday" }, tree((DependencyObject)groupView.FindName("PackageList")).OfType<Button>().Where(x => x.Name == "Grid").Select(x => x.Content));

            // Its details, and its scene edited with a new level.
            click(groupView, "Monday");
            var details = (PackageDetailsView)packageView.FindName("DetailsView");
            Assert.True(details.IsVisible);
            ((ListBox)details.FindName("SceneList")).SelectedIndex = 0;
            click(details, "Edit");
            // Edit replaces the whole panel with the editor. A picture scene that has a file shows
            // its preview and the picture imports only.
            var editor = Assert.IsType<EditFileView>(named<Border>("PartialViewContainer").Child);
            Assert.True(isVisible(editor.FindName("ScenePreview")));
            Assert.True(isVisible(editor.FindName("ImportPictureButtonsContainer")));
            Assert.False(isVisible(editor.FindName("ImportVideoButtonsContainer")));
            Assert.False(isVisible(editor.FindName("ImportThumbnailButton")));
            var name = (TextBox)editor.FindName("NameTextBox");
            Assert.Equal("Forecheck", name.Text);
            name.Text = "Forecheck 2";
            click(editor, "Levels");
            var levels = Assert.IsType<EditLevelsWindow>(named<Border>("WindowContainer").Child);
            // The TextBox count is taken before adding, so the last TextBox after Add belongs to
            // the new level.
            var levelCount = tree(levels).OfType<TextBox>().Count();
            click(levels, "Add");
            tree(levels).OfType<TextBox>().Last().Text = "Juniors";
            click(levels, "Save");
            Assert.Null(named<Border>("WindowContainer").Child);
            // Saving stores exactly one more level and closes the window, and the editor then
            // lists the new level.
            Assert.Equal(levelCount + 1, get<LevelRepository>().GetAll().Count());
            Assert.Contains(tree(editor).OfType<TextBlock>(), x => x.Text == "Juniors");

            // Back to the packages: the scene was saved on leaving.
            click(named<object>("PackagesButton"));
            // Leaving the editor returns the same PackageView instance and saves the renamed
            // scene.
            Assert.Same(packageView, named<Border>("PartialViewContainer").Child);
            Assert.Equal("Forecheck 2", get<ISceneRepository>().GetAll().Single(x => x.Id == scene.Id).Name);

            // A video scene without a preview offers the video and thumbnail imports.
            void edit(int sceneIndex)
            {
                // The editor has replaced the panel, so the list and the Monday details are opened
                // again each time. The groupView and details objects found earlier are reused.
                click(packageView.FindName("PackageButton"));
                click(groupView, "Monday");
                ((ListBox)details.FindName("SceneList")).SelectedIndex = sceneIndex;
                click(details, "Edit");
            }
            // The Breakout clip video has no file, so the editor shows the video and thumbnail
            // imports without a preview.
            edit(1);
            Assert.True(isVisible(editor.FindName("ImportVideoButtonsContainer")));
            Assert.False(isVisible(editor.FindName("ImportPictureButtonsContainer")));
            Assert.True(isVisible(editor.FindName("ImportThumbnailButton")));
            Assert.False(isVisible(editor.FindName("ScenePreview")));
            // An animation without a preview shows its placeholder instead.
            click(named<object>("PackagesButton"));
            edit(2);
            Assert.True(isVisible(editor.FindName("AnimationPreviewPlaceholder")));
            Assert.False(isVisible(editor.FindName("ScenePreview")));
            click(named<object>("PackagesButton"));

            // Leaving the panel once more ends that leaving alone: the editor is not opened again.
            var ended = 0;
            // The callback counts completions: it must run exactly once, and the panel must stay
            // in place.
            packageView.NavigateFrom(() => ended++);
            frames();
            Assert.Equal(1, ended);
            Assert.Same(packageView, named<Border>("PartialViewContainer").Child);
        }

        [Fact]
        public void CoachDropsASceneOnASinglePackageRowAndOnAnArticle_AndADropOutsideTheListsAddsNothing()
        {
            // This test checks drag and drop onto a package row and an article, and that a drop
            // outside the lists adds nothing.
            start(false);
            logIn("coach@example.com", "coach-password");
            var packageView = Assert.IsType<PackageView>(named<Border>("PartialViewContainer").Child);
            var repository = get<IPackageRepository>();
            var single = new Package { Name = "Monday", Type = PackageType.Single };
            repository.Add(single);
            var browser = (PackageBrowserView)packageView.FindName("BrowserView");
            var articles = (ArticleBrowserView)packageView.FindName("ArticleBrowserView");
            // The drag handlers come back when the panel is shown again after another tab.
            click(named<object>("MessagesButton"));
            click(named<object>("PackagesButton"));
            // The host's scene list starts the drag; the pointer then moves and is released over the target.
            void drop(string name, Func<UIElement> over)
            {
                // Every drop creates a new picture scene with a one-byte file in the scenes
                // folder.
                var scene = new Scene { Id = Guid.NewGuid(), Name = name, Type = SceneType.Picture };
                File.WriteAllBytes(Path.Combine(get<IHCVApplication>().ScenesFolderPath, scene.Id.ToString()), new byte[] { 1 });
                get<ISceneRepository>().Add(scene);
                var press = new MouseButtonEventArgs();
                // The press is raised on the root before StartDrag receives the same arguments.
                _view.Content.RaisePreviewMouseDown(press);
                Singleton<DragDropManager>.Instance.StartDrag(scene, null, null, null, press);
                frames();
                // Once the drag starts, either the package list or the article list must be shown
                // as a target.
                Assert.True(browser.IsVisible || articles.IsVisible);
                // The target is looked up only now, after the drag has changed the view, because
                // over is a function.
                var target = over();
                target.RaisePreviewMouseMove(new MouseEventArgs());
                target.RaisePreviewMouseUp(new MouseButtonEventArgs());
                frames();
            }
            drop("Forecheck", () => visible<Button>(browser, x => Equals(x.Content, "Monday")));
            drop("Breakout", () => (UIElement)packageView.FindName("PackageButton"));
            // Only Forecheck, dropped on the Monday row, was added. The drop on PackageButton
            // added nothing.
            Assert.Equal(new[] { "Forecheck" }, repository.GetAllScenesInPackage(single).Select(x => x.Scene.Name));

            // On organisation 1's article the scene goes to the backend's article; its details show the article's name before the download.
            click(visible<Button>(browser, x => Equals(x.Content?.ToString(), "1")));
            // Kept as a function so the article's button is found again after each refresh of the
            // list.
            Func<Button> article = () => tree(visible<StackPanel>(articles, x => x.Name == "Button" && tree(x).OfType<TextBlock>().Any(t => t.Text == "Club warm-up"))).OfType<Button>().Single();
            drop("Cycle", article);
            click(article());
            var details = (PackageDetailsView)packageView.FindName("DetailsView");
            Assert.Contains(tree(details).OfType<TextBlock>(), x => x.IsVisible && x.Text == "Club warm-up");
            click(details, "Download");
            // After the download, the list shows the backend's scene first and then the dropped
            // Cycle scene.
            Assert.Equal(new[] { "Skating circuit", "Cycle" }, tree((DependencyObject)details.FindName("SceneList")).OfType<TextBlock>().Select(x => x.Text));
        }

        [Fact]
        public void CoachRefusesAnEmptyPasswordAndAPlayer_AndItsMainViewOpensTheWindowsNothingElseOpens_AndTheyCloseOnTheirButton()
        {
            start(false);
            // An empty password fails and shows the failure dialog, and the player account is
            // refused by the coach edition.
            logIn("coach@example.com", "", false);
            Assert.Contains(tree(named<Border>("DialogContainer")).OfType<TextBlock>(), x => x.Text == "Login failed");
            logIn("player@example.com", "player-password", false);
            logIn("coach@example.com", "coach-password");
            // Each main-view button opens its window in WindowContainer, and the window's
            // CloseButton empties that container again.
            foreach (var button in new[] { "EditNoteButton", "EditPlayerButton", "EditTeamButton", "NewsletterButton" })
            {
                click(named<object>(button));
                var window = Assert.IsAssignableFrom<FrameworkElement>(named<Border>("WindowContainer").Child);
                click(window.FindName("CloseButton"));
                Assert.Null(named<Border>("WindowContainer").Child);
            }
            // A team window shown again still closes on its button.
            var team = new EditTeamWindow();
            // The same EditTeamWindow is opened twice. NavigateTo registers a callback that closes
            // the presenter, and the second pass shows that closing still works after reopening.
            for (int i = 0; i < 2; i++)
            {
                get<IWindowContentPresenter>().Open(team);
                team.NavigateTo((viewName, args) => get<IWindowContentPresenter>().Close());
                click(team.FindName("CloseButton"));
                Assert.Null(named<Border>("WindowContainer").Child);
            }
            click(named<object>("VideoTutorialsButton"));
            // VideoTutorials and Messages replace the panel content, not the window container.
            Assert.IsType<VideoTutorialsView>(named<Border>("PartialViewContainer").Child);
            click(named<object>("MessagesButton"));
            Assert.IsType<MessagesView>(named<Border>("PartialViewContainer").Child);
        }
    }
}
