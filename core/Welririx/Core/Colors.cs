using System.Drawing;

namespace Welririx.Core
{
    public static class Colors
    {
        /// <summary>A colour as page markup writes it: its name when it has one, else #RRGGBB.</summary>
        public static string ToString(Color color)
        {
            return ColorTranslator.ToHtml(color);
        }
    }
}
