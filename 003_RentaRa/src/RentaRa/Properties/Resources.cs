using System.Drawing;

namespace RentaRa.Properties
{
    /// <summary>
    /// The images the settings program shows. The art is not in the project, so each is a blank
    /// placeholder of its size.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Blank(int size)
        {
            return new Bitmap(size, size);
        }

        internal static Bitmap service_running => Blank(16);
        internal static Bitmap service_stopped => Blank(16);
        internal static Bitmap Ampeross_Qetto_2_Sync => Blank(32);
        internal static Bitmap Red => Blank(16);
        internal static Bitmap Green => Blank(16);
        internal static Bitmap Blue => Blank(16);
        internal static Bitmap add_circle => Blank(16);
        internal static Bitmap trash => Blank(16);
    }
}
