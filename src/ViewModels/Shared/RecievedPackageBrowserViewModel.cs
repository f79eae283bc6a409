/*
 * Lists the received packages and opens one of them in the package details. NavigateTo reads the
 * list from the repository on every visit and stores the navigation callback that
 * ShowDetailsCommand later calls, so the command relies on NavigateTo having run first. Leaving
 * takes no work: both leave hooks call their callbacks at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// The received packages downloaded to this device; one opens in the package details.
    /// </summary>
    public class RecievedPackageBrowserViewModel : BaseViewModel
    {
        private IRecievedFileRepository _recievedFileRepository;
        private ObservableCollection<RecievedFile> _recievedFiles;
        private Action<string, object[]> _requestNavigation;

        public ObservableCollection<RecievedFile> RecievedFiles
        {
            get
            {
                return _recievedFiles;
            }
            set
            {
                _recievedFiles = value;
                NotifyPropertyChanged("RecievedFiles");
            }
        }

        public ICommand ShowDetailsCommand { get; private set; }

        public RecievedPackageBrowserViewModel(IRecievedFileRepository recievedFileRepository)
        {
            _recievedFileRepository = recievedFileRepository;

            ShowDetailsCommand = new BaseCommand(execute_ShowDetails);
        }

        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            // Each visit builds a new collection instead of refilling the old one, so the setter's
            // change notice makes the view rebind to fresh data.
            RecievedFiles = new ObservableCollection<RecievedFile>(_recievedFileRepository.GetRecievedPackages());
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        /// <summary>
        /// The parameter is the received package to open.
        /// </summary>
        private void execute_ShowDetails(object o)
        {
            // A parameter that is not a RecievedFile reaches the details page as null.
            _requestNavigation("PackageDetails", new object[] { o as RecievedFile });
        }
    }
}
