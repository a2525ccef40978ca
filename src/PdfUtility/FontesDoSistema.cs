/*
 * Sets up PDFsharp font lookup. On Windows it uses the installed fonts; elsewhere it registers
 * itself as the global resolver, unless one is already set. That resolver maps every family to
 * DejaVu Sans regular or bold, read from Pasta.
 */
using System;
using System.IO;
using PdfSharp.Fonts;

namespace PdfUtility
{
    /// <summary>
    /// Fonts for PDF text: the Windows ones, or DejaVu Sans (fonts-dejavu-core package) on Mono.
    /// </summary>
    public class FontesDoSistema : IFontResolver
    {
        private const string Pasta = "/usr/share/fonts/truetype/dejavu";

        public static void Instala()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            else if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FontesDoSistema();
        }

        /// <summary>
        /// The family name and italic flag are ignored, so each request maps to one of two face
        /// names that GetFont turns into files.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");

        /// <summary>
        /// For example, "DejaVuSans-Bold" reads DejaVuSans-Bold.ttf under Pasta. A missing file
        /// makes ReadAllBytes throw.
        /// </summary>
        public byte[] GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Pasta, faceName + ".ttf"));
    }
}
