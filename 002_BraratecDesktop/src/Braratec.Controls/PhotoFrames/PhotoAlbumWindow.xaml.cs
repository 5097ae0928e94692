/*
 * Lets the user browse photos in a list that can be scrolled by dragging with the mouse, and open
 * the selected item. Its data context is a PhotoAlbumViewModel built with this window. The three
 * preview mouse handlers form one gesture: the press records where it started, a move past a small
 * threshold captures the mouse and scrolls, and the release ends the drag. Closing the window
 * cancels background work through ITaskCancelService. The open button shows videos in the shell's
 * default app and sends other files to IPhotoService.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Controls.ViewModels;
using Braratec.Shared;
using Braratec.Shared.Helpers;
using Braratec.Shared.Interfaces;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ListBox = System.Windows.Controls.ListBox;
using static Braratec.Controls.VisualHelper;

namespace Braratec.Controls.PhotoFrames
{
    /// <summary>
    /// PhotoAlbumWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoAlbumWindow : Window
    {
        /// <summary>
        /// Where the left button went down, relative to the ListBox; null while no press is being
        /// tracked.
        /// </summary>
        private Point? _mouseDownPoint;
        /// <summary>
        /// Scroll offset at press time. Each move computes the new offset from this value and the
        /// total distance moved, not step by step.
        /// </summary>
        private double _mouseDownVerticalOffset;
        /// <summary>
        /// Set only once a press has moved past DragThreshold; until then the press still counts as
        /// an ordinary click on an item.
        /// </summary>
        private bool _isDragging;
        private ScrollViewer _scrollViewer;
        /// <summary>
        /// Vertical distance in device-independent units that a press must travel before it turns
        /// into a drag.
        /// </summary>
        private const double DragThreshold = 6;

        public PhotoAlbumWindow()
        {
            InitializeComponent();
            this.DataContext = new PhotoAlbumViewModel(this);
            LangHelper.InitLang(this);
        }

        /// <summary>
        /// EnsureHandle creates the native window before it is shown, so the owner can be set
        /// first. ShowDialog blocks until the user closes the window, so the caller gets back a
        /// window that is already closed.
        /// </summary>
        public static PhotoAlbumWindow CreateWithOwner(nint owner)
        {
            var window = new PhotoAlbumWindow();
            var handle = new WindowInteropHelper(window).EnsureHandle();
            OwnerHelper.SetOwner(handle, owner);

            window.ShowDialog();
            return window;
        }
        /// <summary>
        /// Marking this handled stops WPF from shifting the whole window when touch scrolling
        /// reaches the end of the list.
        /// </summary>
        private void ListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The ScrollViewer is looked up once and kept in _scrollViewer. If the list has none, no
        /// press is recorded and no drag can start.
        /// </summary>
        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ListBox listBox) return;

            // 缓存 ScrollViewer（第一次查询）
            if (_scrollViewer is null)
                _scrollViewer = FindVisualChild<ScrollViewer>(listBox);

            if (_scrollViewer is null) return;

            _mouseDownPoint = e.GetPosition(listBox);
            _mouseDownVerticalOffset = _scrollViewer.VerticalOffset;
            _isDragging = false;
        }

        /// <summary>
        /// Example: a press at Y=100 with offset 300, then a move to Y=140, gives delta 40, and the
        /// list scrolls to offset 260, so the content follows the pointer. A move of only 5 units
        /// returns early and leaves the click alone.
        /// </summary>
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseDownPoint is null || _scrollViewer is null) return;
            if (sender is not ListBox listBox) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;

            var currentPos = e.GetPosition(listBox);
            var delta = currentPos.Y - _mouseDownPoint.Value.Y;

            if (!_isDragging)
            {
                if (System.Math.Abs(delta) < DragThreshold)
                    return;

                _isDragging = true;
                // Capturing the mouse keeps moves and the release coming to this list even when
                // the pointer leaves it.
                listBox.CaptureMouse();
            }

            _scrollViewer.ScrollToVerticalOffset(_mouseDownVerticalOffset - delta);
            e.Handled = true;
        }

        /// <summary>
        /// The release is marked handled only after a real drag, so a drag does not also act as a
        /// click on an item. A plain click passes through unchanged.
        /// </summary>
        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ListBox listBox)
            {
                _mouseDownPoint = null;
                _isDragging = false;
                return;
            }

            if (_isDragging)
            {
                if (listBox.IsMouseCaptured)
                    listBox.ReleaseMouseCapture();

                e.Handled = true;
            }

            _mouseDownPoint = null;
            _isDragging = false;
        }



        private void tip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.tip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handling the press here stops it from bubbling to parent elements.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            this.tip.Visibility = Visibility.Collapsed;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.tip.Visibility = Visibility.Visible;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Cancels pending work through the service before the base class raises Closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Ioc.Default.GetService<ITaskCancelService>().CancelTask();
            base.OnClosed(e);
        }
        /// <summary>
        /// Does nothing unless there is a current photo whose path is non-empty and points to an
        /// existing file.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as PhotoAlbumViewModel;
            if (dataContext != null && dataContext.CurrentPhoto != null && !string.IsNullOrEmpty(dataContext.CurrentPhoto.Path)
                 && File.Exists(dataContext.CurrentPhoto.Path))
            {
                // The extension check ignores case, so ".MP4" also opens in the default shell app
                // instead of the preview window.
                if (Path.GetExtension(dataContext.CurrentPhoto.Path).Equals(".mp4", StringComparison.OrdinalIgnoreCase))
                {
                    Process.Start(
                      new ProcessStartInfo(dataContext.CurrentPhoto.Path)
                      {
                          UseShellExecute = true
                      });
                    return;
                }
                //打开预览窗口
                Ioc.Default.GetService<IPhotoService>().OpenPreviewWindow(new WindowInteropHelper(this).Handle, dataContext.CurrentPhoto.Path);
            }

        }
    }
}
