// Stand-in for Prism (Prism.Forms), written from this app's callers: navigation by paths of
// registered page names through Application.MainPage, FlyoutPage (MasterDetailPage) details and
// NavigationPage stacks, telling pages and their view models when they are left and arrived at.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>Page types by the names given to RegisterForNavigation.</summary>
    internal static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        public static void Register(string name, Type pageType)
        {
            lock (Pages)
                Pages[name] = pageType;
        }

        public static Type GetPageType(string name)
        {
            lock (Pages)
            {
                if (Pages.TryGetValue(name, out var pageType))
                    return pageType;
            }
            throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
        }

        public static string GetName(Type pageType)
        {
            lock (Pages)
                return Pages.FirstOrDefault(p => p.Value == pageType).Key ?? pageType.Name;
        }
    }

    /// <summary>
    /// The navigation service of one page (or of the application when Page is null). Relative
    /// paths start at that page: under a FlyoutPage the first segment becomes the Detail, under a
    /// NavigationPage (or from a page inside one) segments are pushed; from the application they
    /// become Application.MainPage.
    /// </summary>
    internal class PageNavigationService : INavigationService
    {
        private readonly IContainerProvider _container;

        public PageNavigationService(IContainerProvider container)
        {
            _container = container;
        }

        public Page Page { get; set; }

        private class Segment
        {
            public string Name;
            public NavigationParameters Parameters;
            public Page Page;
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            return NavigateAsync(name, parameters, null, true);
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => ParseSegment(s, parameters))
                    .ToList();
                if (segments.Count == 0)
                    throw new ArgumentException($"'{name}' names no page.", nameof(name));

                var from = name.StartsWith("/") ? null : Page;
                // Prism first asks the page being left and its view model, through
                // IConfirmNavigation, whether navigation may go ahead, and it adds the navigation
                // mode to the parameters. This stub does neither: it navigates without asking and
                // passes the parameters as given.
                await Navigate(from, segments, parameters ?? new NavigationParameters(), useModalNavigation, animated);
                return new NavigationResult();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Navigation to '{name}' failed: {ex}");
                return new NavigationResult(ex);
            }
        }

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            return GoBackAsync(parameters, null, true);
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var navigationPage = Page?.Parent as NavigationPage;
                var modalStack = Application.Current.MainPage?.Navigation.ModalStack;
                var topPage = TopOf(Page);

                if (useModalNavigation != true && navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    NotifyFrom(navigationPage.CurrentPage, parameters);
                    // The popped page is only dropped here. Prism calls IDestructible.Destroy on
                    // each page and view model it removes, but this stub never does, whether it
                    // pops, pops to root or replaces a detail.
                    await navigationPage.PopAsync(animated);
                    NotifyTo(navigationPage.CurrentPage, parameters);
                }
                else if (useModalNavigation != false && topPage != null && modalStack != null && modalStack.Contains(topPage))
                {
                    NotifyFrom(CurrentPageOf(topPage), parameters);
                    await Application.Current.MainPage.Navigation.PopModalAsync(animated);
                    NotifyTo(CurrentPageOf(modalStack.LastOrDefault() ?? Application.Current.MainPage), parameters);
                }
                else
                {
                    // e.g. the root page of the main page's detail: there is nothing to go back to.
                    throw new InvalidOperationException($"There is no page to go back to from '{GetPath()}'.");
                }
                return new NavigationResult();
            }
            catch (Exception ex)
            {
                return new NavigationResult(ex);
            }
        }

        /// <summary>Pops the NavigationPage that holds this service's page back to its first page.</summary>
        public async Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var navigationPage = Page?.Parent as NavigationPage;
                if (navigationPage == null || navigationPage.Navigation.NavigationStack.Count < 2)
                    throw new InvalidOperationException($"There is no page to go back to from '{GetPath()}'.");
                NotifyFrom(navigationPage.CurrentPage, parameters);
                await navigationPage.PopToRootAsync(false);
                NotifyTo(navigationPage.CurrentPage, parameters);
                return new NavigationResult();
            }
            catch (Exception ex)
            {
                return new NavigationResult(ex);
            }
        }

        /// <summary>The registered names from the root page down to this service's page.</summary>
        internal string GetPath()
        {
            try
            {
                var names = new List<string>();
                Element element = Page ?? CurrentPageOf(Application.Current?.MainPage);
                while (element is Page page)
                {
                    if (page.Parent is NavigationPage navigationPage)
                    {
                        var stack = navigationPage.Navigation.NavigationStack;
                        for (var i = stack.ToList().IndexOf(page); i >= 0; i--)
                            names.Add(PageNavigationRegistry.GetName(stack[i].GetType()));
                        element = navigationPage;
                    }
                    else
                    {
                        names.Add(PageNavigationRegistry.GetName(page.GetType()));
                        element = page.Parent;
                    }
                }
                names.Reverse();
                return "/" + string.Join("/", names);
            }
            catch (Exception)
            {
                // Only debug text is built from this, so it must never fail.
                return string.Empty;
            }
        }

        private static Segment ParseSegment(string text, INavigationParameters passed)
        {
            var at = text.IndexOf('?');
            var segment = new Segment
            {
                Name = at < 0 ? text : text.Substring(0, at),
                Parameters = at < 0 ? new NavigationParameters() : new NavigationParameters(text.Substring(at + 1))
            };
            if (passed is NavigationParameters passedParameters)
            {
                foreach (var entry in passedParameters.Entries)
                    segment.Parameters.Add(entry.Key, entry.Value);
            }
            return segment;
        }

        private async Task Navigate(Page from, List<Segment> segments, INavigationParameters parameters, bool? useModal, bool animated)
        {
            var arrived = new List<Segment>();

            if (from == null)
            {
                // The new page tree is complete before it becomes the main page.
                var root = await Build(segments, 0, arrived);
                NotifyFrom(CurrentPageOf(Application.Current.MainPage), parameters);
                // The page tree this replaces is not destroyed. Prism would call
                // IDestructible.Destroy on its pages and view models before letting them go.
                Application.Current.MainPage = root;
            }
            else if (from is FlyoutPage flyout)
            {
                if (TryRevisitDetail(flyout, segments))
                    return;
                var detail = await Build(segments, 0, arrived);
                NotifyFrom(CurrentPageOf(flyout.Detail), parameters);
                flyout.Detail = detail;
                flyout.IsPresented = false;
            }
            else
            {
                var navigationPage = useModal == true ? null : from as NavigationPage ?? from.Parent as NavigationPage;
                if (navigationPage != null)
                {
                    var pages = segments.Select(s => CreatePage(s, arrived)).ToList();
                    NotifyFrom(navigationPage.CurrentPage, parameters);
                    foreach (var page in pages)
                        await navigationPage.PushAsync(page, animated);
                }
                else if (useModal == false)
                {
                    throw new InvalidOperationException($"'{GetPath()}' is not inside a NavigationPage, so '{segments[0].Name}' cannot be pushed.");
                }
                else
                {
                    var page = await Build(segments, 0, arrived);
                    NotifyFrom(CurrentPageOf(from), parameters);
                    await from.Navigation.PushModalAsync(page, animated);
                }
            }

            // Innermost page first, the outermost container last.
            for (var i = arrived.Count - 1; i >= 0; i--)
                NotifyTo(arrived[i].Page, arrived[i].Parameters);
        }

        /// <summary>
        /// "Navigation/X" while the detail's NavigationPage already shows an X: that page stays and
        /// is told it was left and arrived at again.
        /// </summary>
        private static bool TryRevisitDetail(FlyoutPage flyout, List<Segment> segments)
        {
            if (segments.Count != 2 || !(flyout.Detail is NavigationPage detail))
                return false;
            var current = detail.CurrentPage;
            if (detail.GetType() != PageNavigationRegistry.GetPageType(segments[0].Name)
                || current?.GetType() != PageNavigationRegistry.GetPageType(segments[1].Name))
                return false;

            NotifyFrom(current, segments[1].Parameters);
            flyout.IsPresented = false;
            NotifyTo(current, segments[1].Parameters);
            return true;
        }

        /// <summary>Creates the page of segments[index] with the following segments inside it.</summary>
        private async Task<Page> Build(List<Segment> segments, int index, List<Segment> arrived)
        {
            var page = CreatePage(segments[index], arrived);
            if (index + 1 < segments.Count)
            {
                if (page is FlyoutPage flyout)
                    flyout.Detail = await Build(segments, index + 1, arrived);
                else if (page is NavigationPage navigationPage)
                {
                    for (var i = index + 1; i < segments.Count; i++)
                        await navigationPage.PushAsync(CreatePage(segments[i], arrived), false);
                }
                else
                    throw new NotSupportedException($"'{segments[index].Name}' holds no other page, so '{segments[index + 1].Name}' cannot follow it.");
            }
            return page;
        }

        private Page CreatePage(Segment segment, List<Segment> arrived)
        {
            var pageType = PageNavigationRegistry.GetPageType(segment.Name);
            Page page;
            // The parameterless constructor comes first: the container would pick
            // NavigationPage(Page root) and hand it a blank root page.
            if (pageType.GetConstructor(Type.EmptyTypes) != null)
            {
                try
                {
                    page = (Page)Activator.CreateInstance(pageType);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
            else
            {
                page = (Page)_container.Resolve(pageType);
            }

            // Pages that say nothing about their view model get the registered one.
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);

            segment.Page = page;
            arrived.Add(segment);
            return page;
        }

        private static Page CurrentPageOf(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    return CurrentPageOf(flyout.Detail);
                case NavigationPage navigationPage:
                    return CurrentPageOf(navigationPage.CurrentPage);
                default:
                    return page;
            }
        }

        private static Page TopOf(Page page)
        {
            while (page?.Parent is Page parent)
                page = parent;
            return page;
        }

        private static void NotifyFrom(Page page, INavigationParameters parameters)
        {
            foreach (var aware in AwareOf(page))
                aware.OnNavigatedFrom(parameters);
        }

        private static void NotifyTo(Page page, INavigationParameters parameters)
        {
            foreach (var aware in AwareOf(page))
                aware.OnNavigatedTo(parameters);
        }

        private static IEnumerable<INavigatedAware> AwareOf(Page page)
        {
            if (page == null)
                yield break;
            if (page is INavigatedAware awarePage)
                yield return awarePage;

            // A binding context inherited from the parent (the NavigationPage inside the main
            // page) belongs to the parent and is told through it.
            var context = page.BindingContext;
            if (context is INavigatedAware awareContext && context != page && context != page.Parent?.BindingContext)
                yield return awareContext;
        }
    }
}
