using System.Drawing;

namespace Presentation.Infra.Images
{
    public static class TransparentBitmap
    {
        // Imagem vazia (transparente) para células sem ícone
        public static Bitmap Bitmap { get; } = new Bitmap(16, 16);
    }
}
