/*
 * One-way binding converter that returns minus half of a double, so a width of 80 becomes -40, an
 * offset that centers an element; converting back is not supported.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System;
    using System.Windows.Data;

    public class CenterValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return -(double)value / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
