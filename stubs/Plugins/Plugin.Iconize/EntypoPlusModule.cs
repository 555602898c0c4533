// Stand-in for Plugin.Iconize's EntypoPlus font module: the icon keys with the "ep" prefix.
namespace Plugin.Iconize.Fonts
{
    public class EntypoPlusModule : IIconModule
    {
    }
}
