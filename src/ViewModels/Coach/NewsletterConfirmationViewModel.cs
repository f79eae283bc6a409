using System;
using CV.MVVM;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Newsletter confirmation pop-up; keeps the callback, the window closes itself.
    /// </summary>
    public class NewsletterConfirmationViewModel : BaseViewModel
    {
        private Action<string, object[]> _navigationRequest;

        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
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
