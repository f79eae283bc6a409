using System;
using System.Linq;
using CV.MVVM;
using TELTALIA.Models;

namespace TELTALIA
{
    /// <summary>
    /// Edit-player pop-up; keeps the callback and the passed player, the window closes itself.
    /// </summary>
    public class EditPlayerViewModel : BaseViewModel
    {
        private Action<string, object[]> _navigationRequest;
        private Player _player;

        /// <summary>
        /// What the window was opened for, the first navigation parameter; null when none was
        /// passed.
        /// </summary>
        public Player Player
        {
            get
            {
                return _player;
            }
            private set
            {
                _player = value;
                NotifyPropertyChanged("Player");
            }
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            Player = parameters == null ? null : parameters.FirstOrDefault() as Player;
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
