/*
 * Sends a package or a single scene file to the owner of an e-mail address. NavigateTo takes the
 * item and clears the address and warning. Share builds the file to send and calls the share
 * service. On success it asks to close; on failure it shows a translated warning. The command can
 * run again after a failure, and it builds a fresh file each time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// The coach's share window: sends the package or scene passed in on navigation to the user
    /// with the given e-mail, then closes.
    /// </summary>
    public class ShareViewModel : BaseViewModel
    {
        private IShareService _shareService;
        private ShareHelper _shareHelper;
        private IHCVApplication _application;
        private Localizator _localizator;
        private object _subject;
        private string _email;
        private string _warningMessage;
        private Action<string, object[]> _navigationRequest;

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                NotifyPropertyChanged("Email");
            }
        }

        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }
            set
            {
                _warningMessage = value;
                NotifyPropertyChanged("WarningMessage");
            }
        }

        public ICommand ShareCommand { get; private set; }

        public ShareViewModel(IShareService shareService, ShareHelper shareHelper, IHCVApplication application, Localizator localizator)
        {
            _shareService = shareService;
            _shareHelper = shareHelper;
            _application = application;
            _localizator = localizator;

            ShareCommand = new RelayCommand(execute_Share, canExecute_Share, this);
        }

        /// <summary>
        /// parameters[0] is the Package or the Scene to share.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            // Anything that is not a Scene is treated as a Package when sharing.
            _subject = parameters.FirstOrDefault();
            // With Email cleared, canExecute_Share is false until an address is typed.
            Email = null;
            WarningMessage = null;
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private bool canExecute_Share(object o)
        {
            // Only checks for non-blank text. A 404 reply from the share service is shown as
            // recipient not found.
            return !string.IsNullOrWhiteSpace(Email);
        }

        /// <summary>
        /// A package travels as its archive; a scene as a copy of its file named after the scene.
        /// </summary>
        private void execute_Share(object o)
        {
            string filePath;
            RecievedFileType fileType;
            var scene = _subject as Scene;
            // A subject that is null or not a Scene takes the package path, where "as Package"
            // gives null for a non-Package.
            if (scene == null)
            {
                filePath = _shareHelper.CreatePackageArchive(_subject as Package);
                fileType = RecievedFileType.Package;
            }
            else
            {
                // Each scene share gets its own Guid folder, so the copy can take the scene's name
                // without clashing with a file from an earlier share.
                var folder = Path.Combine(_application.TemporaryFolderPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                filePath = Path.Combine(folder, scene.Name);
                // Scene files are stored under their Guid id, not their name. File.Copy throws if
                // the source file is missing.
                File.Copy(Path.Combine(_application.ScenesFolderPath, scene.Id.ToString()), filePath);
                // Maps by member name, for example SceneType.Video becomes RecievedFileType.Video.
                // Enum.Parse throws if RecievedFileType has no member of that name.
                fileType = (RecievedFileType)Enum.Parse(typeof(RecievedFileType), scene.Type.ToString());
            }

            // Cleared before the call, so the message from a previous failure does not stay shown.
            WarningMessage = null;
            _shareService.Share(Email, filePath, fileType, () =>
            {
                // Success closes the window with an empty argument list.
                _navigationRequest("AnyView", new object[0]);
            }, (code, message) =>
            {
                // Code 404 shows the recipient-not-found text. Any other code, for example 500,
                // shows the connection message.
                WarningMessage = _localizator.GetTranslationByKey(code == 404 ? "Share_Recipient_Not_Found_Message" : "Could_Not_Connect_To_Server_Message");
            });
        }
    }
}
