using Xamarin.Forms;

namespace AlviLin.Device.Resources
{
    /// <summary>
    /// The application's resources: styles (with colours), converters, images and commands. Their
    /// entries are held here directly, so that code reading Application.Current.Resources[key]
    /// finds them too (that indexer looks only one merge level deep).
    /// </summary>
    public class AppResources : ResourceDictionary
    {
        public AppResources()
        {
            foreach (var dictionary in new ResourceDictionary[] { new AppStyles(), new Converters(), new Images(), new Commands() })
                AddEntries(dictionary);
        }

        private void AddEntries(ResourceDictionary dictionary)
        {
            foreach (var merged in dictionary.MergedDictionaries)
                AddEntries(merged);
            foreach (var entry in dictionary)
                this[entry.Key] = entry.Value;
        }
    }
}
