/*
 * Shows and hides an audio-list popup: a click opens mpPopup, and releasing the pointer on the
 * grid or choosing an item in audioList closes it. Each time the popup opens, the selection
 * handler is detached and reattached. A helper places any popup centered on a target element,
 * above or below it, by measuring the popup content and mapping the target's corners into the root
 * content's coordinates.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Braratec.Views
{
    public sealed partial class MicroPhoneControl : UserControl
    {
        public MicroPhoneControl()
        {
            this.InitializeComponent();
        }

        private void OpenAudioList_Click(object sender, RoutedEventArgs e)
        {
            mpPopup.IsOpen = true;
        }
        /// <summary>
        /// Horizontal offset centers the popup on the target and is clamped at 0; e.g. target
        /// X=100, width 40, popup width 80 gives 100+(40-80)/2=80. Below puts the popup's top at
        /// the target's bottom, above subtracts the popup height from the target's top, and both
        /// add extraYOffset.
        /// </summary>
        private void OpenPopupAtElement(Microsoft.UI.Xaml.Controls.Primitives.Popup popup, Microsoft.UI.Xaml.FrameworkElement target, bool preferredBelow, double extraYOffset)
        {
            if (popup == null || target == null)
                return;

            popup.XamlRoot = target.XamlRoot;

            // With no placement target, the offsets computed below are taken relative to the root
            // content.
            popup.PlacementTarget = null;

            var popupRoot = popup.XamlRoot?.Content;
            if (popupRoot == null)
                return;

            // 弹窗内容尺寸
            Windows.Foundation.Size popupSize = new Size(0, 0);
            // If the child is not a FrameworkElement the size stays 0x0, so the popup's left edge
            // lands on the target's center.
            if (popup.Child is FrameworkElement fe)
            {
                // 测量弹窗内容尺寸
                fe.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                popupSize = fe.DesiredSize;
            }

            // 获取目标控件在根内容坐标系中的位置
            var transform = target.TransformToVisual(popupRoot);
            Windows.Foundation.Point targetTopLeft = transform.TransformPoint(new Windows.Foundation.Point(0, 0));
            Windows.Foundation.Point targetBottomRight = transform.TransformPoint(new Windows.Foundation.Point(target.ActualWidth, target.ActualHeight));

            // 计算目标控件的宽高
            var targetWidth = targetBottomRight.X - targetTopLeft.X;
            var targetHeight = targetBottomRight.Y - targetTopLeft.Y;

            // 计算水平偏移量（确保弹窗居中对齐目标控件）
            var horizontalOffset = targetTopLeft.X + (targetWidth - popupSize.Width) / 2;

            // 确保水平偏移不会使弹窗超出左边界
            popup.HorizontalOffset = (horizontalOffset > 0) ? horizontalOffset : 0;

            // 计算垂直偏移量
            if (preferredBelow)
            {
                popup.VerticalOffset = targetTopLeft.Y + targetHeight +extraYOffset;
            }
            else
            {
                popup.VerticalOffset = targetTopLeft.Y - popupSize.Height + extraYOffset;
            }

            // An already open popup is closed and reopened so it shows again at the new offsets.
            if (popup.IsOpen)
            {
                popup.IsOpen = false;
            }
            popup.IsOpen = true;
        }
        private void Grid_PointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            mpPopup.IsOpen = false;

        }

        private void audioList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mpPopup.IsOpen = false;

        }

        private void mpPopup_Opened(object sender, object e)
        {
            if (mpPopup.IsOpen)
            {
                // Removing before adding leaves at most one subscription, so repeated openings
                // never make a selection close the popup more than once; removing an absent
                // handler does nothing.
                audioList.SelectionChanged -= audioList_SelectionChanged;

                //重新绑定事件监听
                audioList.SelectionChanged += audioList_SelectionChanged;

            }
        }

    }
}
