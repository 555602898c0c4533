/*
 * Turns a XAML image path into an embedded-resource ImageSource, choosing either the app assembly
 * or the common assembly as the source.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device.Foundation.MarkupExtensions
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : XamlExtensionBase, IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            // Slashes of either kind become dots and dots at either end are dropped, so the text
            // follows embedded resource naming.
            string imageResourceId = Source.Replace("/", ".").Replace("\\", ".").Trim(new char[] { '.' });

            bool inCommon = imageResourceId.Contains("Common");

            string finalid = null;
            Assembly srcassembly = null;

            // The Common check is case-sensitive and matches anywhere in the id.
            if (imageResourceId.StartsWith(_appns) && inCommon == false)
            {
                finalid = imageResourceId;
                srcassembly = _appassembly;
            }
            else
            {
                // Test if the source navigation starts at the resources folder
                finalid = (imageResourceId.StartsWith("Resources")) ? $"{DefaultCommonResourcesNamespace}.{imageResourceId}" : imageResourceId;
                // Example: Resources/Images/logo.png becomes
                // AlviLin.Device.Common.Resources.Images.logo.png and is loaded from the common
                // assembly.
                srcassembly = _commonassembly;
            }

            return ImageSource.FromResource(finalid, srcassembly);
        }
    }
}
