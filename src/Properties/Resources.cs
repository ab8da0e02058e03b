/*
 * Reads SprTri's icon from an embedded PNG, a new Bitmap per access.
 */
using System.Drawing;

namespace VoussoirPlugin03.Properties
{
    internal static class Resources
    {
        internal static Bitmap SprTri =>
            new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("VoussoirPlugin03.Resources.SprTri.png"));
    }
}
