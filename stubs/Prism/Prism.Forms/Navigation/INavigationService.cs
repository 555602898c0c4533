// Stand-in for Prism (Prism.Forms), written from this app's callers: the navigation contract the
// view models hold, the result it returns and the calls view models receive.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        /// <summary>Navigates by a relative path of registered names, e.g. "Navigation/JobsListPage" or "JobDetailMainPage?jobId=7".</summary>
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        /// <param name="useModalNavigation">true: modal; false: push on the enclosing NavigationPage; null: push where there is one, else modal.</param>
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public interface INavigationResult
    {
        bool Success { get; }

        /// <summary>Why the navigation failed; null on success. Failures are returned, not thrown.</summary>
        Exception Exception { get; }
    }

    internal class NavigationResult : INavigationResult
    {
        public NavigationResult(Exception exception = null)
        {
            Exception = exception;
        }

        public bool Success => Exception == null;

        public Exception Exception { get; }
    }

    /// <summary>
    /// Called on a page or its view model when navigation leaves it or arrives at it; the
    /// parameters are never null.
    /// </summary>
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>
        /// The registered names from the root page down to the service's page, e.g.
        /// "/Index/Navigation/JobsListPage/JobDetailMainPage".
        /// </summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            return navigationService is PageNavigationService pageNavigation ? pageNavigation.GetPath() : string.Empty;
        }

        /// <summary>Goes back to the first page of the NavigationPage that holds the service's page.</summary>
        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService navigationService, INavigationParameters parameters)
        {
            return navigationService is PageNavigationService pageNavigation
                ? pageNavigation.GoBackToRootAsync(parameters)
                : Task.FromResult<INavigationResult>(new NavigationResult(new NotSupportedException()));
        }
    }
}
