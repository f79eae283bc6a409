/*
 * Backs the video tutorials tab. It stores the navigation callback given on arrival and lets
 * navigation away complete at once.
 */
using System;
using CV.MVVM;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Video tutorials tab; keeps the callback.
    /// </summary>
    public class VideoTutorialsViewModel : BaseViewModel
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
