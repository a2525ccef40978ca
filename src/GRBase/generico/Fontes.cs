/*
 * Provides one shared bold variant of the default system font.
 */
using System.Drawing;

namespace GRBase.generico
{
    public static class Fontes
    {
        public static Font Bold { get; } = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
    }
}
