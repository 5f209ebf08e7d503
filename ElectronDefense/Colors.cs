/*
 * Holds three fixed title-screen text colours and hands each out through an out parameter; Color
 * is a struct, so callers receive a copy of the stored value.
 */
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public static class Colors
    {
        static private Color _titleTextColor = new Color(8, 53, 83);
        static private Color _titleHighlightTextColor = new Color(98, 194, 255);
        static private Color _titleStartTextColor = new Color(0, 155, 255);

        public static void TitleTextColor(out Color color)
        {
            color = _titleTextColor;
        }
        public static void TitleHighlightTextColor(out Color color)
        {
            color = _titleHighlightTextColor;
        }
        public static void TitleStartTextColor(out Color color)
        {
            color = _titleStartTextColor;
        }
    }
}
