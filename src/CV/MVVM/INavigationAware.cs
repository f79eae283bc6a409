using System;

namespace CV.MVVM
{
    /// <summary>
    /// A view or view model that is navigated to with a callback it calls, with a view name and
    /// its parameters, when it wants to go elsewhere; and is asked to leave
    /// (RequestNavigateFrom) or told it is left (NavigateFrom), calling back when done.
    /// </summary>
    public interface INavigationAware
    {
        void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters);
        void RequestNavigateFrom(Action navigatedFrom);
        void NavigateFrom(Action navigatedFrom);
    }
}
