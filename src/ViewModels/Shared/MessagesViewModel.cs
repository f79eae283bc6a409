/*
 * Lists the files shared with the user by asking the share service for them and wrapping each one
 * in a MessageItemViewModel. The user can download one file or delete the checked ones. Every
 * server call sets ConnectingToServer while it runs and clears it in both the success and the
 * failure callback, and failures end in a localized InfoMessage rather than a dialog. A download
 * records the file in the received-file repository only after it has succeeded. A deletion is
 * confirmed first, and the list is fetched again once the server has answered for every checked
 * file.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// The files other users shared with the user, from the server: download one into the file
    /// list or the received packages, delete the checked ones.
    /// </summary>
    public class MessagesViewModel : BaseViewModel
    {
        private IRecievedFileRepository _recievedFileRepository;
        private IShareService _shareService;
        private IOptionDialogPresenter _optionDialog;
        private ObservableCollection<MessageItemViewModel> _messages;
        private MessageItemViewModel _selectedMessage;
        private bool _connectingToServer;
        private string _infoMessage;
        private Localizator _localizator;
        /// <summary>
        /// Kept as a RelayCommand, not just ICommand, so its RaiseCanExecuteChanged can be called
        /// when the list is replaced and can be handed to each item.
        /// </summary>
        private RelayCommand _deleteCommand;

        public ObservableCollection<MessageItemViewModel> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                _messages = value;
                NotifyPropertyChanged("Messages");
            }
        }

        public MessageItemViewModel SelectedMessage
        {
            get
            {
                return _selectedMessage;
            }
            set
            {
                _selectedMessage = value;
                NotifyPropertyChanged("SelectedMessage");
            }
        }

        public bool ConnectingToServer
        {
            get
            {
                return _connectingToServer;
            }
            set
            {
                _connectingToServer = value;
                NotifyPropertyChanged("ConnectingToServer");
            }
        }

        /// <summary>
        /// What the last download or list request ended with.
        /// </summary>
        public string InfoMessage
        {
            get
            {
                return _infoMessage;
            }
            set
            {
                _infoMessage = value;
                NotifyPropertyChanged("InfoMessage");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
        }

        public ICommand DownloadCommand { get; private set; }

        public MessagesViewModel(IRecievedFileRepository recievedFileRepository,
            IShareService shareService,
            IUSerSettings userSettings,
            IOptionDialogPresenter optionDialog,
            Localizator localizator)
        {
            _recievedFileRepository = recievedFileRepository;
            _shareService = shareService;
            _optionDialog = optionDialog;
            _localizator = localizator;

            _deleteCommand = new RelayCommand(execute_Delete, canExecute_Delete, this);
            DownloadCommand = new RelayCommand(execute_Download, canExecute_Download);
        }

        /// <summary>
        /// Both editions' views pass null for the callback and the parameters.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            // The previous visit's message is cleared before the list is fetched again.
            InfoMessage = null;
            UpdateMessageList();
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        /// <summary>
        /// The coach's view passes null.
        /// </summary>
        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded?.Invoke();
        }

        public void UpdateMessageList()
        {
            ConnectingToServer = true;
            _shareService.GetRecievedFiles(files =>
            {
                ConnectingToServer = false;
                // Each item receives the delete command's RaiseCanExecuteChanged callback; the
                // whole collection is replaced rather than updated in place.
                Messages = new ObservableCollection<MessageItemViewModel>(files.Select(x => new MessageItemViewModel(x, _deleteCommand.RaiseCanExecuteChanged)));
                // Raised after the replacement because the new list may have no checked items at
                // all, and then Delete must become unavailable.
                _deleteCommand.RaiseCanExecuteChanged();
            }, (code, message) =>
            {
                // On failure the previous list stays as it was; only the message changes.
                ConnectingToServer = false;
                InfoMessage = _localizator.GetTranslationByKey("Could_Not_Connect_To_Server_Message");
            });
        }

        /// <summary>
        /// The text shown once the file is downloaded.
        /// </summary>
        protected virtual string getFileDownloadedMessage(RecievedFile recievedFile)
        {
            // Received packages and other files get different texts; the file name fills the
            // translation's first format placeholder.
            var key = recievedFile.FileType == RecievedFileType.Package ? "Package_Downloaded_Message" : "File_Downloaded_Message";
            return string.Format(_localizator.GetTranslationByKey(key), recievedFile.FileName);
        }

        private bool canExecute_Download(object o)
        {
            // The item arrives as the command parameter, not from SelectedMessage, so a download
            // can be started from any row.
            return o is MessageItemViewModel;
        }

        private void execute_Download(object o)
        {
            var file = (o as MessageItemViewModel).File;
            InfoMessage = null;
            ConnectingToServer = true;
            // The local target path comes from the repository, and the file is added to the
            // repository only in the success callback, so a failed download leaves no record.
            _shareService.DownloadRecievedFile(file, _recievedFileRepository.GetFilePath(file), () =>
            {
                _recievedFileRepository.Add(file);
                ConnectingToServer = false;
                InfoMessage = getFileDownloadedMessage(file);
            }, (code, message) =>
            {
                ConnectingToServer = false;
                InfoMessage = _localizator.GetTranslationByKey("Could_Not_Connect_To_Server_Message");
            }, null);
        }

        private bool canExecute_Delete(object o)
        {
            // False before any list has been fetched, and while none of the items is checked.
            return Messages != null && Messages.Any(x => x.IsChecked);
        }

        private void execute_Delete(object o)
        {
            // No callback is given for the second button, so only the confirming answer deletes
            // anything.
            _optionDialog.Show(_localizator.GetTranslationByKey("Delete_Messages_Title"),
                _localizator.GetTranslationByKey("Delete_Messages_Message"),
                _localizator.GetTranslationByKey("Yes_Text"),
                _localizator.GetTranslationByKey("No_Text"),
                () =>
                {
                    // Copied into a list first, so the count is fixed before any request goes out.
                    var checkedMessages = Messages.Where(x => x.IsChecked).ToList();
                    // Shared by every callback below through the closure. With three checked files
                    // it goes 3, 2, 1, 0, and only the answer that brings it to 0 fetches the
                    // list.
                    var remaining = checkedMessages.Count;
                    foreach (var message in checkedMessages)
                    {
                        // The list is asked for again once every deletion has answered.
                        Action answered = () =>
                        {
                            remaining--;
                            if (remaining == 0)
                            {
                                UpdateMessageList();
                            }
                        };
                        // Success and failure both count as an answer, so one failed deletion does
                        // not stop the list from being refreshed.
                        _shareService.DeleteRecievedFile(message.File, answered, (code, text) => answered());
                    }
                });
        }
    }
}
