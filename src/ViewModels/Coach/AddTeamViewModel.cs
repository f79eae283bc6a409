/*
 * View model for choosing a team to attach to a package. NavigateTo stores the navigation callback
 * and the package, clears the selection and reloads every team from the repository. The add
 * command is enabled only while a team is selected. It writes that team's id into the package,
 * saves the package and requests "AnyView". Both leave hooks complete at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Picks one of the user's teams for the package passed in on navigation; adding it closes the
    /// window with the team as the first argument, which tells the opener to refresh its lines.
    /// </summary>
    public class AddTeamViewModel : BaseViewModel
    {
        private ITeamRepository _teamRepository;
        private IPackageRepository _packageRepository;
        private Package _package;
        private ObservableCollection<Team> _teams;
        private Team _selectedTeam;
        private Action<string, object[]> _navigationRequest;

        public ObservableCollection<Team> Teams
        {
            get
            {
                return _teams;
            }
            set
            {
                _teams = value;
                NotifyPropertyChanged("Teams");
            }
        }

        public Team SelectedTeam
        {
            get
            {
                return _selectedTeam;
            }
            set
            {
                _selectedTeam = value;
                NotifyPropertyChanged("SelectedTeam");
            }
        }

        public ICommand AddTeamCommand { get; private set; }

        public AddTeamViewModel(ITeamRepository teamRepository, IPackageRepository packageRepository)
        {
            _teamRepository = teamRepository;
            _packageRepository = packageRepository;

            AddTeamCommand = new RelayCommand(execute_AddTeam, canExecute_AddTeam, this);
        }

        /// <summary>
        /// parameters[0] is the package that gets the team.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            // The package must be passed, since execute_AddTeam writes to it without a check.
            _navigationRequest = navigationRequest;
            _package = parameters.FirstOrDefault() as Package;
            // Cleared before the new list is loaded, so a team picked on an earlier visit does not
            // stay selected and keep the command enabled.
            SelectedTeam = null;
            Teams = new ObservableCollection<Team>(_teamRepository.GetAll());
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private void execute_AddTeam(object o)
        {
            // The package is changed in memory before Update, so the caller's object carries the
            // new TeamId even if saving throws.
            _package.TeamId = SelectedTeam.Id;
            _packageRepository.Update(_package);
            _navigationRequest("AnyView", new object[] { SelectedTeam });
        }

        private bool canExecute_AddTeam(object o)
        {
            return SelectedTeam != null;
        }
    }
}
