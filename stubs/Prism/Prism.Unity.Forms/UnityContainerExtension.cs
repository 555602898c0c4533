// Stand-in for Prism (Prism.Unity.Forms), written from this app's callers: the registrations and
// resolves of the app, carried out by the Unity container.
using System;
using System.Linq;
using Prism.Ioc;
using Unity;
using Unity.Resolution;

namespace Prism.Unity
{
    internal class UnityContainerExtension : IContainerExtension
    {
        private readonly IUnityContainer Instance = new UnityContainer();

        public void Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
        }

        public void RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
        }

        public void RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
        }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type);
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            var overrides = parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray();
            return Instance.Resolve(type, overrides);
        }
    }
}
