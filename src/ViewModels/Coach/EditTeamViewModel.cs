using System;
using System.Linq;
using CV.MVVM;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Edit-team pop-up; keeps the callback and the passed team, the window closes itself.
    /// </summary>
    public class EditTeamViewModel : BaseViewModel
    {
        private Action<string, object[]> _navigationRequest;
        private Team _team;

        /// <summary>
        /// What the window was opened for, the first navigation parameter; null when none was
        /// passed.
        /// </summary>
        public Team Team
        {
            get
            {
                return _team;
            }
            private set
            {
                _team = value;
                NotifyPropertyChanged("Team");
            }
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            Team = parameters == null ? null : parameters.FirstOrDefault() as Team;
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }
    }
}
