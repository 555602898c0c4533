// Stand-in for Plugin.Iconize (Iconize.With and IIconModule): keeps the icon modules the app registers.
using System.Collections.Generic;

namespace Plugin.Iconize
{
    /// <summary>A font of icons; its keys are the texts of IconButton/IconLabel.</summary>
    public interface IIconModule
    {
    }

    public static class Iconize
    {
        public static readonly List<IIconModule> Modules = new List<IIconModule>();

        public static void With(IIconModule module)
        {
            if (!Modules.Contains(module))
                Modules.Add(module);
        }
    }
}
