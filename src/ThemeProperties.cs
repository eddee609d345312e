/*
 * Declares an attached property, CellPadding, that any element can carry as a Thickness. The
 * static Get and Set methods are what XAML attached-property syntax calls. A style or template can
 * read the value back through them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace CalraLix
{
    public static class ThemeProperties
    {
        /// <summary>
        /// The default Thickness(2, 3, 2, 3) gives 2 on the left and right and 3 on the top and
        /// bottom. No metadata flags are set, so the value is not inherited and changing it does
        /// not trigger layout.
        /// </summary>
        public static readonly DependencyProperty CellPaddingProperty = DependencyProperty.RegisterAttached
            ( "CellPadding" ,  typeof(Thickness), typeof(ThemeProperties),
               new FrameworkPropertyMetadata(new Thickness(2.0, 3.0, 2.0, 3.0)) );

        public static Thickness GetCellPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(CellPaddingProperty);
        }

        public static void SetCellPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(CellPaddingProperty, value);
        }
    }
}
