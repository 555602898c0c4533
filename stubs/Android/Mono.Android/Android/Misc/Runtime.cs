// Stand-in for Mono.Android's Android.Runtime: the attribute on bound enum parameters and the resource id updater.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>The app's Resource ids are final in its own assembly, so there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}
