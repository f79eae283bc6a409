/*
 * Backs a pop-up whose only action is closing. NavigateTo stores the callback, and CloseCommand
 * calls it with "AnyView". Closing before any NavigateTo does nothing. Leaving completes
 * immediately.
 */
using System;
using System.Windows.Input;
using CV.MVVM;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Newsletter confirmation pop-up; keeps the callback, which its close button calls.
    /// </summary>
    public class NewsletterConfirmationViewModel : BaseViewModel
    {
        private Action<string, object[]> _navigationRequest;

        public ICommand CloseCommand { get; }

        public NewsletterConfirmationViewModel()
        {
            // Passes null, not an empty array, as the argument list.
            CloseCommand = new BaseCommand(x => _navigationRequest?.Invoke("AnyView", null));
        }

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
