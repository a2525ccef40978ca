/*
 * Loads image bytes with PDFsharp and draws them from the top-left corner of a new page, scaled to
 * fit. It then saves the document into a MemoryStream that the caller receives and owns.
 */
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfUtility
{
    /// <summary>
    /// One-page PDF with the note's image, fitted to the page.
    /// </summary>
    public class NotaFiscalDeServicosPdfBuilder
    {
        public MemoryStream GeraPdf(byte[] imagem)
        {
            var pdf = new MemoryStream();
            using (var documento = new PdfDocument())
            {
                var pagina = documento.AddPage();
                using (var figura = XImage.FromStream(new MemoryStream(imagem)))
                using (var grafico = XGraphics.FromPdfPage(pagina))
                {
                    // The smaller ratio fits both sides and keeps the aspect ratio. For example, a
                    // 1190x842-point image on a 595x842 page gives min(0.5, 1) = 0.5.
                    var escala = Math.Min(pagina.Width.Point / figura.PointWidth, pagina.Height.Point / figura.PointHeight);
                    grafico.DrawImage(figura, 0, 0, figura.PointWidth * escala, figura.PointHeight * escala);
                }
                // false leaves the stream open; its position is then at the end, so a reader may
                // need to rewind it.
                documento.Save(pdf, false);
            }
            return pdf;
        }
    }
}
