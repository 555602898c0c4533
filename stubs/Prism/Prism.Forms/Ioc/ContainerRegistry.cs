// Stand-in for Prism (Prism.Forms), written from this app's callers: the container abstraction
// the app, the platform initializer and the navigation code register with and resolve from.
using System;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        /// <summary>A new instance on every resolve.</summary>
        void Register(Type from, Type to);

        /// <summary>One instance for the container's life.</summary>
        void RegisterSingleton(Type from, Type to);

        void RegisterInstance(Type type, object instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        /// <summary>Resolves <paramref name="type"/>, handing the given instances to its dependencies of those types.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public static class ContainerRegistryExtensions
    {
        public static void Register<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            containerRegistry.Register(typeof(TFrom), typeof(TTo));
        }

        public static void RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static void RegisterInstance<T>(this IContainerRegistry containerRegistry, T instance)
        {
            containerRegistry.RegisterInstance(typeof(T), instance);
        }

        /// <summary>
        /// Makes the page reachable under <paramref name="name"/> (its type name when none is given);
        /// its view model is found by naming convention.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView));
        }

        /// <summary>
        /// Makes the page reachable under <paramref name="name"/> (its type name when none is given)
        /// and binds it to <typeparamref name="TViewModel"/>.
        /// </summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView));
            ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
        }
    }
}
