/*
 * Lays out the panel's children in two side-by-side cells or a 2×2 grid that together fill the
 * whole offered size. Measure and arrange both build the same cell rectangles from the current
 * size, mode and spacing. Each then walks the children in order and gives the nth non-null child
 * the nth cell. Children past MaxItems are skipped during measure and arranged into an empty rect.
 * Changing Mode, MaxItems or Spacing invalidates both passes, so the cells are rebuilt.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Braratec.Controls
{
    /// <summary>
    /// Hosts up to MaxItems children in a geometry mode. Auto: 2 columns for up to two children, otherwise a 2×2 grid.
    /// Split2: 2 columns, 1 row. Split4: 2×2 grid.
    /// </summary>
    public sealed class AutoLayout : Panel
    {
        public enum LayoutMode
        {
            /// <summary>
            /// Resolved at layout time from Children.Count, so adding a third child switches to the
            /// grid even when MaxItems is 2.
            /// </summary>
            Auto = 0,
            /// <summary>2 columns, 1 row.</summary>
            Split2,
            /// <summary>2 columns, 2 rows.</summary>
            Split4
        }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(
                nameof(Mode),
                typeof(LayoutMode),
                typeof(AutoLayout),
                new PropertyMetadata(LayoutMode.Auto, OnLayoutPropertyChanged));

        /// <summary>
        /// Caps how many non-null children get a cell. At 0 none are shown, and every child beyond
        /// the cap is arranged into an empty rect.
        /// </summary>
        public static readonly DependencyProperty MaxItemsProperty =
            DependencyProperty.Register(
                nameof(MaxItems),
                typeof(int),
                typeof(AutoLayout),
                new PropertyMetadata(4, OnLayoutPropertyChanged));

        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register(
                nameof(Spacing),
                typeof(double),
                typeof(AutoLayout),
                new PropertyMetadata(12.0, OnLayoutPropertyChanged));

        public LayoutMode Mode
        {
            get => (LayoutMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public int MaxItems
        {
            get => (int)GetValue(MaxItemsProperty);
            set => SetValue(MaxItemsProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        /// <summary>
        /// All three properties share this callback, so any change redoes both measure and arrange.
        /// </summary>
        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AutoLayout panel)
            {
                panel.InvalidateMeasure();
                panel.InvalidateArrange();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            LayoutMode effective = GetEffectiveMode();

            // Uses the same helper as ArrangeOverride, so each child is measured at the size of
            // the cell it later gets, provided the offered size matches.
            List<Rect> slots = GetSlotRects(availableSize, effective, Spacing);

            int slot = 0;
            foreach (UIElement child in Children)
            {
                if (child is not null)
                {
                    if (slot >= MaxItems)
                    {
                        break;
                    }

                    // Clamping the index makes children beyond the number of cells share the last
                    // one. Examples are the third child in Split2, or every child when the size is
                    // empty and only one zero rect exists.
                    Rect r = slots[Math.Min(slot, slots.Count - 1)];
                    child.Measure(new Size(r.Width, r.Height));
                    slot++;
                }
            }

            // Claims the whole offered size instead of summing the children's desired sizes.
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            LayoutMode effective = GetEffectiveMode();

            List<Rect> slots = GetSlotRects(finalSize, effective, Spacing);

            int slot = 0;
            foreach (UIElement child in Children)
            {
                if (child is not null)
                {
                    if (slot >= MaxItems)
                    {
                        // Children beyond MaxItems get a zero-size rect so they take no space, and
                        // any clip set in an earlier pass is removed.
                        child.Arrange(new Rect(0, 0, 0, 0));
                        child.Clip = null;
                    }
                    else
                    {
                        Rect r = slots[Math.Min(slot, slots.Count - 1)];
                        child.Arrange(r);
                        // The clip is in the child's own coordinates, so content larger than its
                        // cell does not draw over the gap or neighbouring cells.
                        child.Clip = new RectangleGeometry
                        {
                            Rect = new Rect(0, 0, r.Width, r.Height)
                        };
                        slot++;
                    }
                }
            }
            return finalSize;
        }

        private LayoutMode GetEffectiveMode()
        {
            if (Mode != LayoutMode.Auto)
            {
                return Mode;
            }

            int count = Children.Count;
            // Uses the raw child count, so children past MaxItems still push Auto into Split4.
            return count <= 2 ? LayoutMode.Split2 : LayoutMode.Split4;
        }

        /// <summary>
        /// Returns two cells side by side (Split2) or four cells in a 2×2 grid (Split4), with a gap between them.
        /// A single empty rect is returned when there is no room.
        /// </summary>
        private static List<Rect> GetSlotRects(Size size, LayoutMode mode, double spacing)
        {
            // NaN sizes become 0 and negative spacing becomes 0, which keeps the arithmetic below
            // in range.
            double w = double.IsNaN(size.Width) ? 0 : size.Width;
            double h = double.IsNaN(size.Height) ? 0 : size.Height;
            spacing = Math.Max(0, spacing);

            List<Rect> list = [];
            // With no width or height a single zero rect is returned, and the callers' clamp to
            // Count - 1 then puts every child in it.
            if (w <= 0 || h <= 0)
            {
                list.Add(new Rect(0, 0, 0, 0));
                return list;
            }

            // Treat Auto like Split2.
            if (mode == LayoutMode.Auto)
            {
                mode = LayoutMode.Split2;
            }

            if (mode == LayoutMode.Split2)
            {
                // The gap is capped at the width. For example, w 500 and spacing 12 give colW 244
                // and a right cell at x 256 with width 244. The right width is taken as the
                // remainder, so both cells and the gap add up to w exactly.
                double gutter = Math.Min(spacing, w);
                double colW = Math.Max(0, (w - gutter) / 2.0);
                list.Add(new Rect(0, 0, colW, h));
                list.Add(new Rect(colW + gutter, 0, w - (colW + gutter), h));
                return list;
            }

            if (mode == LayoutMode.Split4)
            {
                // Same scheme on both axes. For example, 500×300 with spacing 12 gives 244×144
                // cells, with the bottom-right one at (256, 156).
                double innerHgap = Math.Min(spacing, w);
                double innerVgap = Math.Min(spacing, h);
                double colW = Math.Max(0, (w - innerHgap) / 2.0);
                double rowH = Math.Max(0, (h - innerVgap) / 2.0);
                list.Add(new Rect(0, 0, colW, rowH));
                list.Add(new Rect(colW + innerHgap, 0, w - (colW + innerHgap), rowH));
                list.Add(new Rect(0, rowH + innerVgap, colW, h - (rowH + innerVgap)));
                list.Add(new Rect(colW + innerHgap, rowH + innerVgap, w - (colW + innerHgap), h - (rowH + innerVgap)));
                return list;
            }

            // Should not reach here, but make it a safe 1x2 layout.
            double fallbackGutter = Math.Min(spacing, w);
            double fallbackColW = Math.Max(0, (w - fallbackGutter) / 2.0);
            list.Add(new Rect(0, 0, fallbackColW, h));
            list.Add(new Rect(fallbackColW + fallbackGutter, 0, w - (fallbackColW + fallbackGutter), h));
            return list;
        }
    }
}
