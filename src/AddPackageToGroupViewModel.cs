/*
 * Lets the user choose a single package and add it to a package group handed in on navigation.
 * NavigateTo must run first. It stores the group from the first parameter and keeps the navigation
 * callback. It also fills Packages with the repository's top packages, filtered to
 * PackageType.Single. The add command is enabled only while SelectedPackage is set. Running it
 * asks the repository to add the selection to the stored group, then requests navigation to
 * "AnyView".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using CV;
using CV.MVVM;
using CV.Localization;

using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA
{
	public class AddPackageToGroupViewModel : BaseViewModel
	{
		private IPackageRepository _packageRepository;
		private ObservableCollection<Package> _packages;
		private Package _packageGroup;
		private Package _selectedPackage;

		private ICommand _addPackageCommand;

		private Action<string, object[]> _navigationRequest;

		public ObservableCollection<Package> Packages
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

		public Package SelectedPackage
		{
			get
			{
				return _selectedPackage;
			}
			set
			{
				_selectedPackage = value;
				NotifyPropertyChanged("SelectedPackage");
			}
		}

		public Localizator Localizator { get; set; }

		public ICommand AddPackageCommand
		{
			get { return _addPackageCommand; }
		}

		public AddPackageToGroupViewModel(IPackageRepository packageRepository, Localizator localizator)
		{
			_packageRepository = packageRepository;
			Localizator = localizator;

			_addPackageCommand = new RelayCommand(execute_AddPackage, canExecute_AddPackage, this);
		}

		private void execute_AddPackage(object o)
		{
			_packageRepository.AddPackageToGroup(_packageGroup, SelectedPackage);
			// The callback is the one stored by NavigateTo; running the command before NavigateTo
			// leaves it null.
			_navigationRequest.Invoke("AnyView", null);
		}

		private bool canExecute_AddPackage(object o)
		{
			if(SelectedPackage != null)
			{
				return true; 
			}
			return false;
		}

		public void NavigateFrom(Action navigationEnded)
		{
			if (navigationEnded != null)
				navigationEnded();
		}

		public void RequestNavigateFrom(Action navigateFrom)
		{
			if (navigateFrom != null)
				navigateFrom();
		}

		public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
		{
			// The parameters array must have at least one element, or indexing throws. A first
			// parameter that is not a Package becomes a null group.
			_packageGroup = parameters[0] as Package;
			_navigationRequest = navigationRequest;
			Packages = new ObservableCollection<Package>(_packageRepository.GetTopPackages().Where(x => x.Type == PackageType.Single));
		}
	}
}
