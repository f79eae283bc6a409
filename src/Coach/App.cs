/*
 * Boots the Unity app. Start picks the SQLite provider, builds the dependency-injection container
 * into ServiceLocator and resolves services from it. It then prepares files, empties the temporary
 * folder, registers synchronization actions and wires the Noesis UI elements. When the loaded user
 * has a non-zero UserId, it opens that user's database before starting the main view. After
 * startup, Update keeps the Noesis canvas matched to the screen size every frame, and ExecuteTask
 * polls the server for changes on a long timer once a database is set up. The SQLite connection
 * taken in Start is disposed on quit, and on Android the process is ended when the component is
 * destroyed.
 */
using CV.MVVM;
using CV.UI.UserControls;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NoesisUnity;
using SqliteExtensions.Synchronization;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

namespace TELTALIA.Coach
{
    public class App : MonoBehaviour
    {
        /// <summary>
        /// Selects the mobile canvas sizing in adjustMainCanvasSize and is passed to
        /// TELTALIAApplication at startup.
        /// </summary>
        [SerializeField] private bool mobileVersion;
        [SerializeField] private string applicationVersion;
        [SerializeField] private int bundleVersion;
        /// <summary>
        /// Design width the canvas keeps in portrait on mobile; the canvas height is derived from
        /// it and the screen ratio.
        /// </summary>
        [SerializeField] private int portraitModeWidth;
        /// <summary>
        /// Design height the canvas keeps in landscape on mobile; the canvas width is derived from
        /// it and the screen ratio.
        /// </summary>
        [SerializeField] private int landscapeModeHeight;

        private NoesisView _panel;

        private IHCVApplication _applicationSettings;
        private IUSerSettings _userSettings;

        private UnityLogger _logger;

        private Noesis.Canvas _canvas;
        private Noesis.FrameworkElement _mainView;

        private SqliteConnection _sqliteConnection;
        private DataAccess.IDataAccessSetup _dataAccessSetup;

        private CV.MVVM.IWarningDialogPresenter _warningDialogPresenter;
        private SynchronizationService _synchronizationService;

        /// <summary>
        /// Last screen size seen by adjustMainCanvasSize; both start at zero, so the first call
        /// with a real screen always resizes.
        /// </summary>
        private int _lastScreenWidth;
        private int _lastScreenHeight;

        /// <summary>
        /// Windows user32 entry points; Update calls ShowWindow only when running on a Windows
        /// platform.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        public void Start()
        {
            try
            {
                // Noesis calls SoftwareKeyboard whenever a focused element asks for the on-screen
                // keyboard to open or close.
                Noesis.GUI.SetSoftwareKeyboardCallback(SoftwareKeyboard);

                // The provider must be set before any SqliteConnection is opened; Android and
                // WebGL use the platform sqlite3 library, while other platforms use the bundled
                // e_sqlite3 one.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
                }
                else
                {
                    Debug.Log("Using embeded SQLite.");
                    SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                }
                var services = new ServiceCollection();
                services.AddSingleton<IHCVApplication>(new TELTALIAApplication(applicationVersion, bundleVersion, mobileVersion));

                services.AddCommon();
                services.AddViewModels();
                services.AddUICompponents(GetComponent<NoesisView>()); 
                // Every later lookup in Start goes through this container, so all registrations
                // must be made before this line.
                ServiceLocator.Instance.Container = services.BuildServiceProvider();
                _applicationSettings = ServiceLocator.Instance.Container.GetService<IHCVApplication>();
                _userSettings = ServiceLocator.Instance.Container.GetService<IUSerSettings>();
                // The cast yields null if the registered logger is not a UnityLogger, and the
                // LogLevel assignment below would then throw into the catch block.
                _logger = ServiceLocator.Instance.Container.GetService<Microsoft.Extensions.Logging.ILogger>() as UnityLogger;
                var filesSetup = ServiceLocator.Instance.Container.GetService<ApplicationFilesSetup>();
                var localizatior = ServiceLocator.Instance.Container.GetService<CV.Localization.Localizator>();
                Singleton<CreatorControl>.Instance.UpdateTranslation(localizatior);
                // Editor runs log from Trace up; player builds log Information and above.
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                {
                    _logger.LogLevel = LogLevel.Trace;
                }
                else
                {
                    _logger.LogLevel = LogLevel.Information;
                }

                filesSetup.Setup();
                // The catch block checks this for null because a failure before this line leaves
                // it unset.
                _warningDialogPresenter = ServiceLocator.Instance.Container.GetService<CV.MVVM.IWarningDialogPresenter>();
                _logger.OnException += (Exception e) =>
                {
                };
                _synchronizationService = ServiceLocator.Instance.Container.GetService<SynchronizationService>();
                var synchronizedUserSettings = ServiceLocator.Instance.Container.GetService<DataAccess.SynchronizedUserSettings>();
                var appConfigurationService = ServiceLocator.Instance.Container.GetService<DataAccess.ConfigurationService>();
                // Loads the saved user before UserId and SelectedLanguageTag are read further
                // down.
                _userSettings.LoadLogedInUser();
                // The returned instance is not kept; the call only makes the container construct
                // the store.
                ServiceLocator.Instance.Container.GetService<IInAppPurchaseStore>();

                // Clearing the TemporaryFolder on startup because we don't want to leave any unused files lingering.
                foreach (var file in Directory.GetFiles(_applicationSettings.TemporaryFolderPath))
                {
                    File.Delete(file);
                }
                foreach (var subDirectory in Directory.GetDirectories(_applicationSettings.TemporaryFolderPath))
                {
                    // The recursive flag deletes each subfolder with all its contents, leaving the
                    // temporary folder itself in place and empty.
                    Directory.Delete(subDirectory, true);
                }

                ICSharpCode.SharpZipLib.Zip.ZipStrings.CodePage = 0; //to fix names in Ukranian windows

                _dataAccessSetup = ServiceLocator.Instance.Container.GetService<DataAccess.IDataAccessSetup>();
                // Kept so OnApplicationQuit can dispose the connection.
                _sqliteConnection = _dataAccessSetup.DatabaseConnection;

                // Each registration ties a parameter type to the provider that handles it; this
                // happens before ExecuteTask starts polling at the end of Start.
                _synchronizationService.RegisterAsyncAction<DataAccess.AsyncActionProviders.SceneFileDownloadParameter>(ServiceLocator.Instance.Container.GetService<DataAccess.AsyncActionProviders.SceneFileDownloadProvider>());
                _synchronizationService.RegisterAsyncAction<DataAccess.AsyncActionProviders.FileContenActionParameter>(ServiceLocator.Instance.Container.GetService<DataAccess.AsyncActionProviders.FileContentDownloadProvider>());
                _synchronizationService.RegisterAsyncAction<DataAccess.AsyncActionProviders.DeletedFileFromServerParameter>(ServiceLocator.Instance.Container.GetService<DataAccess.AsyncActionProviders.DeletedFileFromServerProvider>());

                _panel = GetComponent<NoesisView>();
                // Elements are found by their XAML names. The as-casts yield null if a name is
                // missing, and the OpenFileDialog assignment would then throw.
                _mainView = _panel.Content.FindName("Main") as Noesis.FrameworkElement;
                _canvas = _panel.Content.FindName("Canvas") as Noesis.Canvas;
                var openFileDialog = _panel.Content.FindName("FileDialog") as OpenFileDialog;
                openFileDialog.Localizator = localizatior;

                // Runs once _canvas is known, so the first layout fits the current screen.
                adjustMainCanvasSize();
                localizatior.LoadTranslation(_userSettings.SelectedLanguageTag);
                // With UserId 0, the per-user database, configuration and crash metadata are
                // skipped, and ExecuteTask skips server checks while IsDatabaseSetup is false.
                if (_userSettings.UserId != 0)
                {
                    _dataAccessSetup.SetupDatabaseForUser(_userSettings.UserId);
                    appConfigurationService.LoadApplicationConfiguration();
                    UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("user_id", _userSettings.UserId.ToString());
                }

                (_mainView as Views.IMainView).Start();

                // The coroutine is started by name, so renaming ExecuteTask breaks this call
                // without any compile error.
                StartCoroutine("ExecuteTask");
            }
            catch (Exception e)
            {
                // Startup failures are logged and shown with message and stack trace instead of
                // propagating; the dialog appears only if its presenter was already resolved.
                Debug.LogError("Error during application startup");
                Debug.LogException(e);
                _warningDialogPresenter?.Show("Error during application startup", e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void Update()
        {
            // user32 exists on Windows only, so elsewhere Escape (Android's back button) does nothing.
            if (Input.GetKeyDown(KeyCode.Escape) && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor))
            {
                ShowWindow(GetActiveWindow(), 2);
            }
            // Called every frame; adjustMainCanvasSize does nothing unless the screen size
            // changed.
            adjustMainCanvasSize();
        }

        private void OnApplicationQuit()
        {
            // Uses the null-conditional operator because Start may have failed before the
            // connection was taken.
            _sqliteConnection?.Dispose();
        }

        private void OnDestroy()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // On Android the whole process is ended when this component is destroyed.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Runs for the life of the component: it checks right away, then again every 350 seconds.
        /// </summary>
        private IEnumerator ExecuteTask()
        {
            while (true)
            {
                // Server checks need a user database, which Start sets up only for a non-zero
                // UserId.
                if (_dataAccessSetup.IsDatabaseSetup)
                {
                    _synchronizationService.CheckForServerChanges();
                }

                yield return new WaitForSeconds(350);
            }
        }

        /// <summary>
        /// On touch-capable platforms other than tvOS and Switch, the touch keyboard serves any
        /// focused element except read-only text boxes. Elsewhere, only a focused TextBox drives
        /// the IME.
        /// </summary>
        static void SoftwareKeyboard(Noesis.UIElement focused, bool open)
        {
            if (Application.platform != RuntimePlatform.tvOS &&
                Application.platform != RuntimePlatform.Switch &&
                TouchScreenKeyboard.isSupported)
            {
                Noesis.TextBox textbox = focused as Noesis.TextBox;
                // A non-TextBox element leaves textbox null and passes this check, so the touch
                // keyboard still opens for it.
                if (textbox != null && textbox.IsReadOnly) return;
                if (open) TouchKeyboard.Open(focused);
                else TouchKeyboard.Close();
            }
            else
            {
                if (focused is Noesis.TextBox)
                {
                    if (open) IME.Open(focused);
                    else IME.Close();
                }
            }
        }

        /// <summary>
        /// Mobile sizing fixes one design dimension and derives the other from the screen ratio.
        /// With landscapeModeHeight 720 on a 1920x1080 screen, the ratio 1.777… gives a 1280x720
        /// canvas; with portraitModeWidth 720 on 1080x1920, the ratio 0.5625 gives 720x1280.
        /// </summary>
        private void adjustMainCanvasSize()
        {
            if (_lastScreenHeight != Screen.height || _lastScreenWidth != Screen.width)
            {
                // The size is recorded before the canvas null check, so a change seen while
                // _canvas is null is not applied later unless the screen changes again.
                _lastScreenHeight = Screen.height;
                _lastScreenWidth = Screen.width;
                var screenRation = (float)Screen.width / Screen.height;
                if (_canvas == null)
                {
                    return;
                }
                if (mobileVersion)
                {
                    if (Screen.width > Screen.height)
                    {
                        // Landscaape
                        _canvas.Width = landscapeModeHeight * screenRation;
                        _canvas.Height = landscapeModeHeight;
                    }
                    else
                    {
                        // Portrait
                        _canvas.Height = portraitModeWidth / screenRation;
                        _canvas.Width = portraitModeWidth;
                    }
                }
                else
                {
                    // On desktop the canvas keeps its current height and only its width follows
                    // the ratio: a 1080-high canvas on a 2560x1080 screen becomes 2560 wide.
                    _canvas.Width = _canvas.Height * screenRation;
                }
            }
        }
    }
}
