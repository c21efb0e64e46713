using System.Drawing;
using System.IO;

namespace RenteTia.Properties
{
    /// <summary>
    /// The library's icons and images, loaded from the files in Resources that the project embeds
    /// in the assembly. The art was missing, so each file there is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Icon checkbox_enabled_checked => LoadIcon("checkbox_enabled_checked.ico");
        internal static Icon checkbox_enabled_unchecked => LoadIcon("checkbox_enabled_unchecked.ico");
        internal static Icon ellipses => LoadIcon("ellipses.ico");
        internal static Icon dropdown => LoadIcon("dropdown.ico");
        internal static Icon dropdown_black => LoadIcon("dropdown_black.ico");
        internal static Icon select_all_icon => LoadIcon("select_all_icon.ico");
        internal static Bitmap uparrow => new Bitmap(LoadStream("uparrow.png"));
        internal static Bitmap downarrow => new Bitmap(LoadStream("downarrow.png"));

        private static Icon LoadIcon(string name)
        {
            using (Stream stream = LoadStream(name))
            {
                return new Icon(stream);
            }
        }

        private static Stream LoadStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }
    }
}
