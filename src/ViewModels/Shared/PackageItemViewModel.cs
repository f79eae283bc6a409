/*
 * Wraps one Package for the browser list and offers three commands on it. Two of them take a
 * dropped Scene or Team and write the change through the package repository. The third asks the
 * navigation callback to open either the group page or the details page, depending on the package
 * type. The repository and the callback both come from the constructor and are used only when a
 * command runs.
 */
using System;
using System.Windows.Input;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// One top-level package in the package browser: opens its details (or the group), and takes
    /// a dropped scene or team when it is a Single package.
    /// </summary>
    public class PackageItemViewModel : BaseViewModel
    {
        private IPackageRepository _packageRepository;
        private Package _package;
        private Action<string, object[]> _navigationRequest;

        public Package Package
        {
            get
            {
                return _package;
            }
            set
            {
                _package = value;
                NotifyPropertyChanged("Package");
            }
        }

        public ICommand AddSceneCommand { get; private set; }
        public ICommand AddTeamCommand { get; private set; }
        public ICommand ShowDetailsCommand { get; private set; }

        public PackageItemViewModel(IPackageRepository packageRepository, Package package, Action<string, object[]> requestNavigation)
        {
            _packageRepository = packageRepository;
            _package = package;
            _navigationRequest = requestNavigation;

            AddSceneCommand = new RelayCommand(execute_AddScene, canExecute_AddScene);
            AddTeamCommand = new RelayCommand(execute_AddTeam, canExecute_AddTeam);
            ShowDetailsCommand = new BaseCommand(execute_ShowDetails);
        }

        /// <summary>
        /// Accepts only a Scene argument, and only while the package is Single. Since `is` is false
        /// for null, a null argument is refused as well.
        /// </summary>
        private bool canExecute_AddScene(object o)
        {
            return o is Scene && Package.Type == PackageType.Single;
        }

        private void execute_AddScene(object o)
        {
            // Reads the scenes already in the package first, so PackageHelper can build the new
            // list from them plus the dropped scene before it is written back.
            var sceneInPackageList = _packageRepository.GetAllScenesInPackage(Package);
            _packageRepository.UpdateSceneInPackage(Package, PackageHelper.AddSceneToPackage(o as Scene, Package, sceneInPackageList));
        }

        private bool canExecute_AddTeam(object o)
        {
            return o is Team && Package.Type == PackageType.Single;
        }

        /// <summary>
        /// Stores the team's Id on the package and saves the whole package through Update. A
        /// package holds one TeamId, so a second drop replaces the first.
        /// </summary>
        private void execute_AddTeam(object o)
        {
            Package.TeamId = (o as Team).Id;
            _packageRepository.Update(Package);
        }

        private void execute_ShowDetails(object o)
        {
            // Group packages open PackageGroup; every other type falls through to PackageDetails.
            // Both pages get the package as their only parameter.
            if (Package.Type == PackageType.Group)
            {
                _navigationRequest("PackageGroup", new object[] { Package });
                return;
            }
            _navigationRequest("PackageDetails", new object[] { Package });
        }
    }
}
