// Stand-in for Plugin.Iconize's IconButton: a Xamarin.Forms Button whose Text is an icon key (e.g. "ep-cross").
using Xamarin.Forms;

namespace Plugin.Iconize
{
    public class IconButton : Button
    {
    }
}
