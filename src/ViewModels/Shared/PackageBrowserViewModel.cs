/*
 * Shows the top-level packages from the package repository and one entry for each organisation in
 * the user settings, and offers a command that opens the received packages. NavigateTo stores the
 * navigation callback first and only then builds both lists, because every package and
 * organisation item is handed that callback when it is created. Both lists are replaced, not
 * updated, on each visit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// The coach's package list: the top-level packages, the user's organisations (each opens its
    /// article browser) and the way to the received packages.
    /// </summary>
    public class PackageBrowserViewModel : BaseViewModel
    {
        private IPackageRepository _packageRepository;
        private ObservableCollection<PackageItemViewModel> _packages;
        private ObservableCollection<OrganizationItemViewModel> _organisations;
        private Package _selectedGroup;
        private IUSerSettings _userSettings;
        /// <summary>
        /// Every item this view model creates holds this callback, so it has to be set before any
        /// item is built.
        /// </summary>
        private Action<string, object[]> _requestNavigation;

        public ObservableCollection<PackageItemViewModel> Packages
        {
            get
            {
                return _packages;
            }
            set
            {
                _packages = value;
                NotifyPropertyChanged("Packages");
            }
        }

        public ObservableCollection<OrganizationItemViewModel> Organisations
        {
            get
            {
                return _organisations;
            }
            set
            {
                _organisations = value;
                NotifyPropertyChanged("Organisations");
            }
        }

        /// <summary>
        /// Cleared by the view on every navigation.
        /// </summary>
        public Package SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                _selectedGroup = value;
                NotifyPropertyChanged("SelectedGroup");
            }
        }

        public ICommand ShowRecievedPackagesCommand { get; private set; }

        public PackageBrowserViewModel(IPackageRepository packageRepository, IUSerSettings userSettings)
        {
            _packageRepository = packageRepository;
            _userSettings = userSettings;

            ShowRecievedPackagesCommand = new BaseCommand(execute_ShowRecievedPackages);
        }

        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            // Runs after the callback is stored; building the items first would hand them the
            // previous visit's callback, or null on the first visit.
            UpdatePackageList();
            // One item per organisation stored in the settings; logIn never stores null there, it
            // stores an empty list instead.
            Organisations = new ObservableCollection<OrganizationItemViewModel>(_userSettings.Organisations.Select(x => new OrganizationItemViewModel(x, _requestNavigation)));
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        public void UpdatePackageList()
        {
            // Public so the package list can be rebuilt without a full navigation; each item also
            // receives the repository itself.
            Packages = new ObservableCollection<PackageItemViewModel>(_packageRepository.GetTopPackages().Select(x => new PackageItemViewModel(_packageRepository, x, _requestNavigation)));
        }

        private void execute_ShowRecievedPackages(object o)
        {
            // An empty parameter array, not null, is passed to the received package browser.
            _requestNavigation("RecievedPackageBrowser", new object[0]);
        }
    }
}
