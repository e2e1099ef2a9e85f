using System;
using System.Linq;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    /// <summary>
    /// A bar in its own column (taller than wide) or row (otherwise) of a Grid. The platform
    /// renderer reports each drag move; the column or row before the bar grows by the distance
    /// moved, and the one after it shrinks by it (a star or auto one takes up the rest by itself).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GridSplitter : View
    {
        public void UpdateGrid(double dx, double dy)
        {
            if (!(Parent is Grid grid))
            {
                return;
            }

            if (Height > Width)
            {
                var column = Grid.GetColumn(this);
                if (column < 1 || column + 1 >= grid.ColumnDefinitions.Count)
                {
                    return;
                }

                var before = grid.ColumnDefinitions[column - 1];
                var after = grid.ColumnDefinitions[column + 1];
                var beforeWidth = before.Width.IsAbsolute
                    ? before.Width.Value
                    : CellSize(grid, view => Grid.GetColumn(view) == column - 1 && Grid.GetColumnSpan(view) == 1,
                        view => view.Width + view.Margin.HorizontalThickness);
                before.Width = new GridLength(Math.Max(0, beforeWidth + dx));
                if (after.Width.IsAbsolute)
                {
                    after.Width = new GridLength(Math.Max(0, after.Width.Value - dx));
                }
            }
            else
            {
                var row = Grid.GetRow(this);
                if (row < 1 || row + 1 >= grid.RowDefinitions.Count)
                {
                    return;
                }

                var before = grid.RowDefinitions[row - 1];
                var after = grid.RowDefinitions[row + 1];
                var beforeHeight = before.Height.IsAbsolute
                    ? before.Height.Value
                    : CellSize(grid, view => Grid.GetRow(view) == row - 1 && Grid.GetRowSpan(view) == 1,
                        view => view.Height + view.Margin.VerticalThickness);
                before.Height = new GridLength(Math.Max(0, beforeHeight + dy));
                if (after.Height.IsAbsolute)
                {
                    after.Height = new GridLength(Math.Max(0, after.Height.Value - dy));
                }
            }
        }

        /// <summary>
        /// A star or auto column or row has no size of its own; its laid-out size is that of the
        /// largest view in it (0 when it holds none).
        /// </summary>
        private static double CellSize(Grid grid, Func<View, bool> isInCell, Func<View, double> size)
        {
            return grid.Children.Where(isInCell).Select(size).DefaultIfEmpty(0).Max();
        }
    }
}
