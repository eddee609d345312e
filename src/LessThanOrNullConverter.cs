/*
 * Binding converter that returns true when the bound int is below the integer written in
 * ConverterParameter. A null value gives false. Example: value 3 with parameter "5" gives true; 5
 * gives false. ConvertBack throws, so the converter works only for one-way bindings.
 */
using System;
using System.Windows.Data;

namespace CalraLix
{
    [ValueConversion(typeof(int), typeof(string))]
    public class LessThanOrNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int and the parameter a string holding an integer.
            // Otherwise the cast or int.Parse throws.
            if (value != null && (int)value < int.Parse((string)parameter))
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value,
        Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
