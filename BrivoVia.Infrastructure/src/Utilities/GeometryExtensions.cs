using System.Windows;

namespace BrivoVia.Infrastructure.Utilities
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// The point in the middle of the rectangle.
        /// </summary>
        public static Point Center(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }
    }
}
