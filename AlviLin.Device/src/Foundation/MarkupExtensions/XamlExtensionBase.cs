/*
 * Holds the two assemblies and the namespace prefixes that markup extensions use to resolve
 * embedded resources.
 */
using System.Reflection;
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.MarkupExtensions
{
    public class XamlExtensionBase
    {
        public const string _appns = "AlviLin";
        public Assembly _appassembly;
        public Assembly _commonassembly;

        public XamlExtensionBase()
        {
            _commonassembly = Assembly.GetAssembly(typeof(ImageResourceExtension));
            // Application.Current must already be set when an extension is constructed, or this
            // line throws.
            _appassembly = Assembly.GetAssembly(Application.Current.GetType());
        }

        public const string DefaultAppResourcesNamespace = "AlviLin.Device";
        public const string DefaultCommonResourcesNamespace = "AlviLin.Device.Common";
    }
}
