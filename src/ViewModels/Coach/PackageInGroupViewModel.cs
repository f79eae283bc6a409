/*
 * Backs one package row inside a group screen, with commands to add a scene, unlink the package
 * from its group and open it. The owning group view model supplies the repository, the group, a
 * removal callback and the navigation action. After the repository unlinks the package, the
 * callback lets the owner drop this row from its list.
 */
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;
using System;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

namespace TELTALIA.ViewModels.Coach
{
    public class PackageInGroupViewModel : BaseViewModel
    {
        private IPackageRepository _packageRepository;
        private Package _package;
        private Package _group;
        private Action<string, object[]> _navigationRequest;
        private Action<Package> _removed;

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
        public ICommand RemoveCommand { get; private set; }
        public ICommand ShowDetailsCommand { get; private set; }

        public PackageInGroupViewModel(IPackageRepository packageRepository, Package package, Package group, Action<Package> removed, Action<string, object[]> requestNavigation)
        {
            _packageRepository = packageRepository;
            _package = package;
            _group = group;
            _removed = removed;
            _navigationRequest = requestNavigation;

            AddSceneCommand = new RelayCommand(execute_AddScene, canExecute_AddScene);
            ShowDetailsCommand = new BaseCommand(execute_ShowDetails);
            RemoveCommand = new BaseCommand(execute_Remove);
        }

        /// <summary>
        /// Scenes can be added only to packages of type Single. Groups and every other type disable
        /// the command.
        /// </summary>
        private bool canExecute_AddScene(object o)
        {
            if(Package.Type != PackageType.Single)
            {
                return false;
            }

            return true;
        }

        private void execute_AddScene(object o)
        {
            // The command parameter should be a Scene; anything else becomes null here. The
            // current scene list is read first, then passed with the scene to PackageHelper, and
            // its result is written back as the package's scenes.
            Scene scene = o as Scene;
            var sceneInPackageList = _packageRepository.GetAllScenesInPackage(Package);

            _packageRepository.UpdateSceneInPackage(Package, PackageHelper.AddSceneToPackage(scene, Package, sceneInPackageList));
        }

        private void execute_Remove(object o)
        {
            // The repository link is removed before the owner is told, so the row leaves the list
            // only after unlinking.
            _packageRepository.RemovePackageFropGroup(_group, Package);
            _removed(Package);
        }

        private void execute_ShowDetails(object o)
        {
            // A group package opens another group screen, so a group inside a group opens in the
            // same kind of view. Every other type opens package details.
            if(Package.Type == PackageType.Group)
            {
                _navigationRequest("PackageGroup", new object[] { Package });
                return;
            }

            _navigationRequest("PackageDetails", new object[] { Package });
        }


    }
}
