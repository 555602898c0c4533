// Stand-in for Prism (Prism.Forms), written from this app's callers: the application base that
// builds the container, runs the registrations in the app's order and starts the app.
using System;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// Registers the types a platform head supplies (DroidInitializer on Android).
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// Start-up order: view-model wiring, then Initialize (container, required types, the platform
    /// initializer's types, the app's types, the app-level navigation service), then OnInitialized.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        private readonly IPlatformInitializer _platformInitializer;
        private IContainerExtension _containerExtension;

        public new static PrismApplicationBase Current => (PrismApplicationBase)Application.Current;

        public IContainerProvider Container => _containerExtension;

        protected INavigationService NavigationService { get; set; }

        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            _platformInitializer = initializer;

            ViewModelLocationProvider.SetDefaultViewModelFactory(CreateViewModel);
            Initialize();
            OnInitialized();
        }

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            RegisterRequiredTypes(_containerExtension);
            _platformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);

            // The application-level service has no page: its paths start at Application.MainPage.
            NavigationService = CreateNavigationService(null);
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            containerRegistry.Register(typeof(INavigationService), typeof(PageNavigationService));
            containerRegistry.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        private INavigationService CreateNavigationService(Page page)
        {
            var navigationService = (INavigationService)_containerExtension.Resolve(typeof(INavigationService));
            if (navigationService is PageNavigationService pageNavigation)
                pageNavigation.Page = page;
            return navigationService;
        }

        /// <summary>
        /// Each view model gets its own navigation service, bound to the page it is built for.
        /// </summary>
        private object CreateViewModel(object view, Type viewModelType)
        {
            var navigationService = CreateNavigationService(view as Page);
            return _containerExtension.Resolve(viewModelType, (typeof(INavigationService), navigationService));
        }
    }
}
