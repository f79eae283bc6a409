using System;
using System.Linq;
using CV.MVVM;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Edit-note pop-up; keeps the callback and the passed note, the window closes itself.
    /// </summary>
    public class EditNoteViewModel : BaseViewModel
    {
        private Action<string, object[]> _navigationRequest;
        private object _note;

        /// <summary>
        /// What the window was opened for, the first navigation parameter; null when none was
        /// passed.
        /// </summary>
        public object Note
        {
            get
            {
                return _note;
            }
            private set
            {
                _note = value;
                NotifyPropertyChanged("Note");
            }
        }

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            Note = parameters == null ? null : parameters.FirstOrDefault();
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
