using System.Drawing;

namespace GRBase.Properties
{
    // Blank images stand in for the icons
    public static class Resources
    {
        public static Bitmap attach => new Bitmap(16, 16);
    }
}
