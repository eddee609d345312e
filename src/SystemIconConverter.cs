/*
 * Turns a system icon, named by ConverterParameter, into a WPF image. The bound value itself is
 * ignored. Reflection reads the public static property of that name on System.Drawing.SystemIcons,
 * for example "Warning", and the icon's handle is converted into a BitmapSource. Converting back
 * is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;
using System.Reflection;

namespace CalraLix
{
    [ValueConversion(typeof(string), typeof(BitmapSource))]
    public class SystemIconConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unknown name makes GetProperty return null, and a null parameter fails at
            // ToString. Either way a NullReferenceException is thrown.
            Icon icon = typeof(SystemIcons).GetProperty(parameter.ToString(), BindingFlags.Public | BindingFlags.Static).GetValue(null, null) as Icon;
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
