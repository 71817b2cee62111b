/*
 * Font sizes set from code.
 */
namespace EvmeZa.Constant
{
    public static class TTFontSize
    {
        public const double FONT_SIZE_13 = 13;
        public const double FONT_SIZE_14 = 14;
        public const double FONT_SIZE_17 = 17;
    }
}
