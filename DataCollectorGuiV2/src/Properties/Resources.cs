using System.Drawing;

namespace DataCollectorGuiV2.Properties
{
    /// <summary>
    /// The pictures the screens' designers use, embedded beside this file.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap icons8_delete_50 => Load("icons8_delete_50.png");

        internal static Bitmap ajax_loader => Load("ajax_loader.gif");

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("DataCollectorGuiV2.Properties." + name));
        }
    }
}
