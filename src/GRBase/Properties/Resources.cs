using System.Drawing;

namespace GRBase.Properties
{
    // Imagens em branco no lugar dos ícones
    public static class Resources
    {
        public static Bitmap attach => new Bitmap(16, 16);
    }
}
