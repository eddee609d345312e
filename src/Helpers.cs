/*
 * Converts typographic points to WPF device-independent pixels using 96 pixels against 72 points
 * per inch, so 12 points gives 16 pixels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace CalraLix
{
    public class Helpers
    {
        public static double PointsToPixels(double points)
        {
            return points * (96.0 / 72.0);
        }
    }
}
