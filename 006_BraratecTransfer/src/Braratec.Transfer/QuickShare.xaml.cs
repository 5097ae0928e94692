/*
 * Code-behind for a window that uses a QuickShareModel as its DataContext and disposes it on
 * close. Refresh, album and cancel buttons are forwarded to the model. Mouse handlers let the
 * window be dragged, and a 6-pixel threshold tells a drag over a device item apart from a click.
 * The list also scrolls to its end as it grows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braratec.Transfer
{
    /// <summary>
    /// QuickShare.xaml 的交互逻辑
    /// </summary>
    public partial class QuickShare : Window
    {
        public QuickShare()
        {
            InitializeComponent();
            DataContext = new QuickShareModel(this);
            // Closed fires however the window is closed, not only through Close_Click, so the
            // model is disposed in every case.
            this.Closed += (_, __) =>
            {
                (DataContext as QuickShareModel)?.Dispose();
            };
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as QuickShareModel)?.RefreshDevicesCommand();
        }


        private void Album_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as QuickShareModel)?.PickAndSend();
        }

        /// <summary>
        /// Set by a left press and cleared by any button release; while it is set, OnMouseMove
        /// drags the window.
        /// </summary>
        private bool isDragging = false;
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                isDragging = true;
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && isDragging)
            {
                // DragMove throws unless the left button is down, which the condition above
                // checks.
                this.DragMove();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            isDragging = false;
            base.OnMouseUp(e);
        }

        private void ListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling this stops the window from being shifted when a touch pan reaches the end
            // of the list.
            e.Handled = true;
        }

        /// <summary>
        /// Window-relative point of the last left press on a device item; null when no press is in
        /// progress.
        /// </summary>
        private Point? _deviceItemDownPos;
        private bool _deviceItemIsDragging;
        private const double DeviceItemDragThreshold = 6.0;

        private void DeviceItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _deviceItemDownPos = e.GetPosition(this);
            _deviceItemIsDragging = false;
        }

        private void DeviceItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_deviceItemDownPos == null) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;

            var pos = e.GetPosition(this);
            double dx = pos.X - _deviceItemDownPos.Value.X;
            double dy = pos.Y - _deviceItemDownPos.Value.Y;
            // Either axis alone is enough: a move of 4 px right and 7 px down passes the threshold
            // through dy.
            if (Math.Abs(dx) >= DeviceItemDragThreshold || Math.Abs(dy) >= DeviceItemDragThreshold)
            {
                _deviceItemIsDragging = true;
            }
        }

        private void DeviceItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_deviceItemIsDragging)
            {
                // 只在确实发生移动时阻止选中
                e.Handled = true;
            }
            // Cleared on every release so that the next press starts a fresh check.
            _deviceItemDownPos = null;
            _deviceItemIsDragging = false;
        }

        private void ListSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is ListBox listBox)
            {
                // Nothing happens unless the ListBox's direct parent is a ScrollViewer.
                if (listBox.Parent is ScrollViewer scrollViewer)
                {
                    scrollViewer.ScrollToEnd();
                }
            }
        }

        private void CancelSend(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the transfer row; if the cast fails, null is passed to
            // the model.
            var item = (sender as FrameworkElement)?.DataContext as Braratec.Transfer.QuickShareTransferItem;
            (DataContext as QuickShareModel)?.CancelSend(item);
        }
    }
}
