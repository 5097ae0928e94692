// Stand-in for CommunityToolkit.WinUI.UI.Controls 7.x UniformGrid, which no registry serves.
// Only what the app's XAML uses (no Rows/Columns set): like the toolkit, the visible children are laid out
// in equal cells, columns = ceil(sqrt(count)) and rows = ceil(count / columns) (2 -> 2x1, 4 -> 2x2).
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public class UniformGrid : Panel
    {
        private int _rows = 1;
        private int _columns = 1;

        protected override Size MeasureOverride(Size availableSize)
        {
            int count = 0;
            foreach (var child in Children)
            {
                if (child.Visibility == Visibility.Visible) count++;
            }
            _columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
            _rows = Math.Max(1, (int)Math.Ceiling(count / (double)_columns));

            var cell = new Size(availableSize.Width / _columns, availableSize.Height / _rows);
            double maxWidth = 0, maxHeight = 0;
            foreach (var child in Children)
            {
                child.Measure(cell);
                maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
                maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
            }

            return new Size(
                double.IsInfinity(availableSize.Width) ? maxWidth * _columns : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? maxHeight * _rows : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = finalSize.Width / _columns;
            double height = finalSize.Height / _rows;
            int index = 0;
            foreach (var child in Children)
            {
                if (child.Visibility != Visibility.Visible)
                {
                    child.Arrange(new Rect(0, 0, 0, 0));
                    continue;
                }
                child.Arrange(new Rect(index % _columns * width, index / _columns * height, width, height));
                index++;
            }
            return finalSize;
        }
    }
}
