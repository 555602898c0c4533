// Stand-in for Plugin.Iconize's IconLabel: a Xamarin.Forms Label whose Text is an icon key (e.g. "ep-cog").
using Xamarin.Forms;

namespace Plugin.Iconize
{
    public class IconLabel : Label
    {
    }
}
