using System.Drawing;

namespace Presentation.Infra.Images
{
    public static class TransparentBitmap
    {
        // Empty (transparent) image for cells without an icon
        public static Bitmap Bitmap { get; } = new Bitmap(16, 16);
    }
}
