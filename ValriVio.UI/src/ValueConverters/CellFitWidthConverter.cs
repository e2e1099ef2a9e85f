using System;
using System.Globalization;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    /// <summary>
    /// Turns the width of a wrapping container into the width of one cell, so that as many cells
    /// as fit side by side share the row evenly. The parameter "True" asks for large tiles.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CellFitWidthConverter : IValueConverter
    {
        private const double MinimumCellWidth = 300d;
        private const double MinimumLargeCellWidth = 150d;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A container not laid out yet reports -1 or 0; -1 leaves the cell's WidthRequest unset.
            if (!(value is double width) || width <= 0)
            {
                return -1d;
            }

            var isLarge = string.Equals(parameter?.ToString(), bool.TrueString, StringComparison.OrdinalIgnoreCase);
            var minimumWidth = isLarge ? MinimumLargeCellWidth : MinimumCellWidth;
            // A container narrower than one cell still gets one cell of its full width.
            var columns = Math.Max(1, Math.Floor(width / minimumWidth));

            return Math.Floor(width / columns);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
