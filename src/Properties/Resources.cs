/*
 * Supplies each named icon as an empty 16x16 bitmap. Every property read builds a new Bitmap,
 * which then belongs to the caller.
 */
using System.Drawing;

namespace QuateVel.Properties
{
    // Blank images in place of the icons
    internal static class Resources
    {
        /// <summary>
        /// Nothing is cached, so disposing one returned image never affects later reads of the same
        /// property.
        /// </summary>
        private static Bitmap imagem() => new Bitmap(16, 16);

        internal static Bitmap attach => imagem();
        internal static Bitmap bullet_branco => imagem();
        internal static Bitmap arrow_up_bold => imagem();
        internal static Bitmap arrow_down_bold => imagem();
        internal static Bitmap page_white_acrobat => imagem();
        internal static Bitmap baseline_get_app_black_18dp => imagem();
        internal static Bitmap page_white_excel => imagem();
        internal static Bitmap documents_stack => imagem();
        internal static Bitmap baseline_menu_black_18dp => imagem();
        internal static Bitmap page_white_find => imagem();
        internal static Bitmap cancel => imagem();
        internal static Bitmap disk => imagem();
        internal static Bitmap page_white_gear => imagem();
        internal static Bitmap text_columns => imagem();
        internal static Bitmap script => imagem();
        internal static Bitmap receipt_text => imagem();
        internal static Bitmap receipts_text => imagem();
        internal static Bitmap date_edit16 => imagem();
        internal static Bitmap date_delete => imagem();
    }
}
