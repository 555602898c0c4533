// Stand-in for Prism (Prism.Forms), written from this app's callers: finds a view's view model
// (registered with RegisterForNavigation, else Views.XPage -> ViewModels.XPageViewModel) and
// builds it through the application's factory.
using System;
using System.Collections.Generic;

namespace Prism.Mvvm
{
    internal static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> ViewModels = new Dictionary<string, Type>();
        private static Func<object, Type, object> _factory = (view, viewModelType) => Activator.CreateInstance(viewModelType);

        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory)
        {
            _factory = factory;
        }

        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (ViewModels)
                ViewModels[viewTypeName] = viewModelType;
        }

        /// <summary>Sets the view's view model; a view without one (e.g. a NavigationPage) is left alone.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var viewModelType = FindViewModelType(view.GetType());
            if (viewModelType != null)
                setDataContext(view, _factory(view, viewModelType));
        }

        private static Type FindViewModelType(Type viewType)
        {
            lock (ViewModels)
            {
                if (ViewModels.TryGetValue(viewType.ToString(), out var registered))
                    return registered;
            }

            var viewName = viewType.FullName;
            if (viewName == null || !viewName.Contains(".Views."))
                return null;
            var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(viewName.Replace(".Views.", ".ViewModels.") + suffix);
        }
    }
}
