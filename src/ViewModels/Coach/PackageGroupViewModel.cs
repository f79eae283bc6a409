/*
 * Drives a screen showing one package group and the packages linked to it. NavigateTo must run
 * first: it takes the group from the first parameter, stores the navigation callback the commands
 * use, watches the group so renames are saved, and builds one PackageInGroupViewModel per linked
 * package. From then on, packages added to this group arrive through the repository's
 * AddedPackageToGroup event, and each child row calls back to remove itself. NavigateFrom detaches
 * the group handler, so each NavigateTo should be paired with one NavigateFrom.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Coach
{
    public class PackageGroupViewModel : BaseViewModel
    {
        private IPackageRepository _packageRepository;
        private ITextInputDialogPresenter _textInputDialogPresneter;
        private IOptionDialogPresenter _optionDialog;
        private Configuration _configuration;

        private ObservableCollection<PackageInGroupViewModel> _packages;
        private Package _group;
        public Package Group
        {
            get
            {
                return _group;
            }
            private set
            {
                _group = value;
                NotifyPropertyChanged("Group");
            }
        }
        public ObservableCollection<PackageInGroupViewModel> Packages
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
        
        /// <summary>
        /// EditCommand toggles this flag and every NavigateTo resets it to false. Nothing in this
        /// class reads it.
        /// </summary>
        private bool _isEditable;

        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }

            set
            {
                _isEditable = value;
                NotifyPropertyChanged("IsEditable");
            }
        }

        public IUSerSettings UserSettings { get; private set; }
        public Localizator Localizator { get; private set; }
        
        public ICommand AddPackageToGroupCommand { get; private set; }
        public ICommand CreatePackageCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand EditCommand { get; private set; }

        public PackageGroupViewModel(IPackageRepository packageRepository, 
            ITextInputDialogPresenter textInputDialogPresneter, 
            IOptionDialogPresenter optionDialog, 
            IUSerSettings userSettings, 
            Localizator localizator,
            Configuration configuration)
        {
            _packageRepository = packageRepository;
            _textInputDialogPresneter = textInputDialogPresneter;
            _optionDialog = optionDialog;
            UserSettings = userSettings;
            Localizator = localizator;
            _configuration = configuration;

            // Subscribed at construction rather than in NavigateTo, so the handler is live from
            // the start; it compares against _group, which NavigateTo sets.
            _packageRepository.AddedPackageToGroup += addedPackageToGroup;

            AddPackageToGroupCommand = new BaseCommand(execute_AddPackageToGroup);
            CreatePackageCommand = new BaseCommand(execute_CreatePackage);
            DeleteCommand = new BaseCommand(execute_Delete);
            EditCommand = new BaseCommand(execute_EditCommand);
        }
        
        /// <summary>
        /// Set by NavigateTo and handed to every child row, so the commands here and in the rows
        /// share one navigation target.
        /// </summary>
        Action<string, object[]> _requestNavigation;
        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            // The first parameter is expected to be the group Package. With a null array the Group
            // set earlier is kept, and the handler attachment below needs Group to be non-null.
            if (null != parameters)
            {
                Group = parameters[0] as Package;
            }

            _requestNavigation = requestNavigation;

            IsEditable = false;

            // Attached on each navigation and detached in NavigateFrom. Without that pairing, a
            // repeated NavigateTo would attach the handler twice and save every rename twice.
            Group.PropertyChanged += PackagePropertyChanged;

            // Each row gets removedPackageFromGroup so it can drop itself from this list after
            // unlinking. It also gets the shared navigation action.
            Packages = new ObservableCollection<PackageInGroupViewModel>(_packageRepository.GetPackagesInGroup(_group).Select(x => new PackageInGroupViewModel(_packageRepository, x, Group, removedPackageFromGroup, _requestNavigation)));
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            Group.PropertyChanged -= PackagePropertyChanged;
            navigationEnded();
        }

        private void execute_AddPackageToGroup(object o)
        {
            _requestNavigation("AddPackageToGroup", new object[] { _group });
        }

        private void execute_CreatePackage(object o)
        {
            // Only ExpiredCoach users are capped, and because of short-circuiting no one else
            // triggers the count. With a limit of 5 and 5 packages already created, the sales
            // screen opens with the limit message instead of the name dialog.
            if(UserSettings.UserRight == UserRight.ExpiredCoach && _packageRepository.GetCreatedPackageCount() >= _configuration.CoachLimitedConfiguration.MaxNumberOfCreatedPackages)
            {
                _requestNavigation("PurchuaseCoachLicenseWindow", new object[] { Localizator.GetTranslationByKey("Sales_Screen_Exceeded_Number_Of_Allowed_Packages") });
                return;
            }

            // The callback gets the entered name. The package is stored before it is linked to the
            // group, and Packages is not changed here: the new row appears only through
            // addedPackageToGroup.
            _textInputDialogPresneter.Show(Localizator.GetTranslationByKey("New_Package_Title"), (string text) =>
            {
                Package package = new Package();
                package.Name = text;

                _packageRepository.Add(package);
                _packageRepository.AddPackageToGroup(Group, package);
            });
        }
        
        private void execute_Delete(object o)
        {
            // The group is removed only in the confirm callback, which then returns to the package
            // browser.
            _optionDialog.Show(Localizator.GetTranslationByKey("Delete_Package_Group_Title"),
                Localizator.GetTranslationByKey("Delete_Package_Group_Message"),
                Localizator.GetTranslationByKey("Yes_Text"),
                Localizator.GetTranslationByKey("No_Text"),
                () =>
                {
                    _packageRepository.Remove(_group);
                    _requestNavigation("PackageBrowser", null);
                });
        }

        private void execute_EditCommand(object o)
        {
            IsEditable = !IsEditable;
        }

        /// <summary>
        /// Compares by Id rather than by reference, so another instance of the same group still
        /// matches. Additions to other groups are ignored.
        /// </summary>
        private void addedPackageToGroup(Package package, Package group)
        {
            if(group.Id.Equals(_group.Id))
            {
                Packages.Add(new PackageInGroupViewModel(_packageRepository, package, _group, removedPackageFromGroup, _requestNavigation));
            }
        }

        private void removedPackageFromGroup(Package package)
        {
            // If no row has that Id, FirstOrDefault yields null and Remove leaves the list
            // unchanged.
            Packages.Remove(Packages.FirstOrDefault(x => x.Package.Id.Equals(package.Id)));
        }
        
        /// <summary>
        /// Only Name changes are written back to the repository.
        /// </summary>
        private void PackagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                _packageRepository.Update(Group);
            }
        }
    }
}
