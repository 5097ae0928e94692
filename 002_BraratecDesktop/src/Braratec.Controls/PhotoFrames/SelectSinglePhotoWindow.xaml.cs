/*
 * A modal dialog for choosing one photo, taken either from the current photo of its
 * SelectSinglePhotoViewModel or from a file picked in an open-file dialog. Both paths store the
 * path in SelectedPhoto and set DialogResult to true, which ends the dialog. The photo ListBox
 * also scrolls by mouse drag. The press handler records the start point and scroll offset, and a
 * move past a small threshold captures the mouse and scrolls relative to that start. The release
 * handler then clears the drag state. Several handlers show or hide a tip panel.
 */
using Microsoft.Win32;
using Braratec.Controls.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.IO;
using static Braratec.Controls.VisualHelper;

namespace Braratec.Controls.PhotoFrames
{
    /// <summary>
    /// SelectSinglePhotoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSinglePhotoWindow : Window
    {
        /// <summary>
        /// Null while no press is being tracked; the move handler ignores input until a press sets
        /// it.
        /// </summary>
        private System.Windows.Point? _mouseDownPoint;
        private double _mouseDownVerticalOffset;
        private bool _isDragging;
        /// <summary>
        /// Found once, on the first press, by searching the ListBox's visual tree, then reused.
        /// </summary>
        private System.Windows.Controls.ScrollViewer? _scrollViewer;
        /// <summary>
        /// Pixels of vertical movement before a press counts as a drag, so small jitter during a
        /// click still selects an item.
        /// </summary>
        private const double DragThreshold = 6.0;

        public string SelectedPhoto;

        public SelectSinglePhotoWindow()
        {
            InitializeComponent();
            DataContext = new SelectSinglePhotoViewModel(this);
            LangHelper.InitLang(this);
        }

        /// <summary>
        /// The native handle is forced into existence before showing, so that the given native
        /// window handle can be set as owner.
        /// </summary>
        public static SelectSinglePhotoWindow CreateWithOwner(nint owner)
        {
            SelectSinglePhotoWindow window = new();
            System.Windows.Interop.WindowInteropHelper helper = new(window);
            Shared.Helpers.OwnerHelper.SetOwner(helper.EnsureHandle(), owner);
            return window;
        }


        /// <summary>
        /// Marking the feedback handled stops the whole window from shifting when touch panning
        /// reaches the end of the list.
        /// </summary>
        private void ListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ListBox listBox)
            {
                return;
            }

            _scrollViewer ??= FindVisualChild<System.Windows.Controls.ScrollViewer>(listBox);
            if (_scrollViewer == null)
            {
                return;
            }

            _mouseDownPoint = e.GetPosition(listBox);
            _mouseDownVerticalOffset = _scrollViewer.VerticalOffset;
            _isDragging = false;
        }

        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseDownPoint == null || _scrollViewer == null)
            {
                return;
            }

            if (sender is not ListBox listBox)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var currentPoint = e.GetPosition(listBox);
            // Positive when the pointer has moved down since the press.
            var dragDelta = currentPoint.Y - _mouseDownPoint.Value.Y;

            if (!_isDragging)
            {
                if (Math.Abs(dragDelta) < DragThreshold)
                {
                    return;
                }

                _isDragging = true;
                // Capturing keeps move and up events coming to the list even if the pointer leaves
                // it mid-drag.
                listBox.CaptureMouse();
            }

            // The offset comes from the starting offset, not a running total: a 40 px drag down
            // from offset 200 gives 160, so the content follows the pointer.
            _scrollViewer.ScrollToVerticalOffset(_mouseDownVerticalOffset - dragDelta);
            // Handling the event stops the ListBox's own mouse-move behaviour while a drag is in
            // progress.
            e.Handled = true;
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ListBox listBox)
            {
                _mouseDownPoint = null;
                _isDragging = false;
                return;
            }

            // Only a real drag swallows the button-up; a plain click passes through, so item
            // selection still works.
            if (_isDragging)
            {
                if (listBox.IsMouseCaptured)
                {
                    listBox.ReleaseMouseCapture();
                }

                e.Handled = true;
            }

            _mouseDownPoint = null;
            _isDragging = false;
        }

        private void tip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            tip.Visibility = Visibility.Collapsed;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the press stops it from bubbling to elements further up the tree.
            e.Handled = true;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            tip.Visibility = Visibility.Collapsed;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            tip.Visibility = Visibility.Visible;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Confirms only when the view model holds a non-empty path to a file that exists;
            // otherwise the dialog stays open.
            if (DataContext is SelectSinglePhotoViewModel vm
                && !string.IsNullOrEmpty(vm.CurrentPhoto)
                && File.Exists(vm.CurrentPhoto))
            {
                SelectedPhoto = vm.CurrentPhoto;
                DialogResult = true;
            }
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Title = LangHelper.GetText("选择图片"),
                Filter = LangHelper.GetText("图片文件") + "|*.jpg;*.jpeg;*.png;",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
            };

            // Passing this window as owner makes the file dialog modal to it; cancelling leaves
            // this dialog open.
            if (ofd.ShowDialog(this) == true)
            {
                SelectedPhoto = ofd.FileName;
                DialogResult = true;
            }
        }
    }
}
