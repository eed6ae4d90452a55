using System.Drawing;
using FontAwesome.Sharp;

namespace DBL.Icons
{
    public class FontAwesomeTools
    {
        /// <summary>
        /// The icon as a square image of size pixels in color, kept visible on a dark background
        /// (back, when given). There is no icon font here, so the image is a blank (transparent)
        /// placeholder of that size. A size of 0 or less throws ArgumentException.
        /// </summary>
        public Image GetFaIconImageDarkSafe(IconChar icon, Color color, int size, Color? back)
        {
            return new Bitmap(size, size);
        }
    }
}
