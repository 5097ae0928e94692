/*
 * Turns a left-button press-and-drag on a ListBox into vertical scrolling of its ScrollViewer, and
 * treats a press and release without dragging as a click that selects the item under the pointer.
 * Setting the attached DisableTouch property to true creates a MouseBehavior that hooks the list's
 * preview mouse events; setting it to false disposes that behavior and removes it from the table.
 * The behavior's three flags and two points carry state from the press, through the moves, to the
 * release.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScrollViewer = System.Windows.Controls.ScrollViewer;

namespace Braratec.Transfer.Helper
{
    public static partial class ListBoxHelper
    {
        /// <summary>
        /// The default is false, so a list gets the drag behavior only once the property is set to
        /// true, and the change callback does the wiring.
        /// </summary>
        public static readonly DependencyProperty DisableTouchProperty =
            DependencyProperty.RegisterAttached("DisableTouch", typeof(bool),
                typeof(ListBoxHelper),
                new PropertyMetadata(false, OnDisableTouchChanged));

        public static bool GetDisableTouch(ListBox obj)
        {
            return (bool)obj.GetValue(DisableTouchProperty);
        }

        public static void SetDisableTouch(ListBox obj, bool value)
        {
            obj.SetValue(DisableTouchProperty, value);
        }

        //保存 ListBox 对应的鼠标行为实例（弱引用 ListBox：窗口关闭后可被回收）
        private static readonly ConditionalWeakTable<ListBox, MouseBehavior> _behaviors
        = new ConditionalWeakTable<ListBox, MouseBehavior>();

        private static void OnDisableTouchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ListBox targets are handled; setting the property on any other element is
            // silently ignored.
            if (d is ListBox listBox)
            {
                // 只有值为 true 时才接管鼠标行为
                if ((bool)e.NewValue)
                {
                    AttachListBox(listBox);
                }
                else
                {
                    DetachListBox(listBox);
                }
            }
        }

        private static void AttachListBox(ListBox listBox)
        {
            var behavior = new MouseBehavior(listBox);
            // The behavior stays reachable through the list's own event handlers; this table entry
            // is what lets DetachListBox find it again to unsubscribe.
            _behaviors.AddOrUpdate(listBox, behavior);
        }

        private static void DetachListBox(ListBox listBox)
        {
            // If the property was never true for this list, no entry exists and nothing happens.
            if (_behaviors.TryGetValue(listBox, out var behavior))
            {
                //取消订阅所有事件
                behavior.Dispose();
                _behaviors.Remove(listBox);
            }
        }

        private sealed partial class MouseBehavior : IDisposable
        {
            /// <summary>
            /// Measured in device-independent units on the vertical axis only, so horizontal motion
            /// never starts a drag.
            /// </summary>
            private const double DragThreshold = 6.0; // 超过这个距离视为“拖动”

            private readonly ListBox _listBox;
            /// <summary>
            /// Null until the list's Loaded event fires; while it is null, moves are ignored and
            /// nothing scrolls.
            /// </summary>
            private ScrollViewer _scrollViewer;

            private bool _isMouseDown;      // 鼠标左键是否按下
            private bool _isDragging;       // 是否已经判定为拖动
            private bool _suppressClickOnUp; // 本次滚动后，抬起时是否不当成一次点击

            private Point _downPoint;
            private Point _lastPoint;

            public MouseBehavior(ListBox listBox)
            {
                _listBox = listBox ?? throw new ArgumentNullException(nameof(listBox));

                _listBox.Loaded += OnLoaded;
                _listBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                _listBox.PreviewMouseMove += OnPreviewMouseMove;
                _listBox.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
                _listBox.LostMouseCapture += OnLostMouseCapture;
            }

            public void Dispose()
            {
                _listBox.Loaded -= OnLoaded;
                _listBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                _listBox.PreviewMouseMove -= OnPreviewMouseMove;
                _listBox.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
                _listBox.LostMouseCapture -= OnLostMouseCapture;
            }

            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                // Prefers a ScrollViewer inside the list's visual tree and falls back to one
                // enclosing the list; if neither exists, the field stays null.
                _scrollViewer = FindDescendant<ScrollViewer>(_listBox)
                                    ?? FindParent<ScrollViewer>(_listBox);
            }

            #region 鼠标事件处理（浏览器式拖动逻辑）

            private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                _isMouseDown = true;
                _isDragging = false;
                _suppressClickOnUp = false;

                // Points are taken relative to the ScrollViewer, which does not move as its
                // content scrolls, so the deltas reflect pointer motion only.
                _downPoint = e.GetPosition(_scrollViewer);
                _lastPoint = _downPoint;

                // Capture keeps move and up events coming to the list even when the pointer leaves
                // it mid-drag.
                _listBox.CaptureMouse();

                // 注意：这里不要 e.Handled = true，以免阻止默认逻辑
            }

            private void OnPreviewMouseMove(object sender, MouseEventArgs e)
            {
                if (!_isMouseDown || e.LeftButton != MouseButtonState.Pressed)
                    return;

                if (_scrollViewer == null)
                    return;

                var currentPoint = e.GetPosition(_scrollViewer);

                // 判断是否可以被认为是拖动
                var distance = Math.Abs(currentPoint.Y - _downPoint.Y);
                // Example: press at Y=100. A move to Y=104 gives distance 4, below 6, so the event
                // passes through untouched. A move to Y=110 gives 10 and starts the drag.
                if (!_isDragging)
                {
                    if (distance >= DragThreshold)
                    {
                        _isDragging = true;
                        _suppressClickOnUp = true;
                    }
                    else
                    {
                        // 小幅移动时不处理，交由外部去处理
                        return;
                    }
                }

                // 拖动逻辑：根据移动方向自动滚动 ScrollViewer
                var delta = currentPoint.Y - _lastPoint.Y;
                // Continuing the example, delta is 110-100=10 on the first drag move, so the
                // offset drops by 10 and the content follows the pointer downward; a next move to
                // Y=115 gives delta 5.
                double newOffset = _scrollViewer.VerticalOffset - delta;

                _scrollViewer.ScrollToVerticalOffset(newOffset);

                _lastPoint = currentPoint;

                // 在确定了拖动时，我们就可以 Handled，以防止出现额外选中行为
                e.Handled = true;
            }

            private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                // A release with no tracked press, or one after capture was lost, is left to the
                // ListBox untouched.
                if (!_isMouseDown)
                    return;

                _isMouseDown = false;
                if (_listBox.IsMouseCaptured)
                {
                    // Releasing capture raises LostMouseCapture, whose handler repeats the flag
                    // reset already done here.
                    _listBox.ReleaseMouseCapture();
                }

                // 如果刚刚发生过拖动，就不要把这次抬起当成“点击”
                if (_suppressClickOnUp)
                {
                    // 阻止点击音效，选中项等行为
                    e.Handled = true;
                }
                else
                {
                    // 如果手势是点击，我们就找到被点击的 ListBoxItem 并进行选中

                    var hit = _listBox.InputHitTest(e.GetPosition(_listBox)) as DependencyObject;
                    if (hit != null)
                    {
                        // Maps the hit element, which may sit deep inside the item template, up to
                        // its containing ListBoxItem; clicks on empty space find no item and
                        // select nothing.
                        var listBoxItem = ItemsControl.ContainerFromElement(_listBox, hit) as ListBoxItem;
                        if (listBoxItem != null)
                        {
                            listBoxItem.IsSelected = true;
                            _listBox.Focus();
                        }
                    }
                }

                _isDragging = false;
                _suppressClickOnUp = false;
            }

            /// <summary>
            /// Capture taken away by another element abandons the press, so the following up event
            /// is ignored; the suppress flag is reset on the next press.
            /// </summary>
            private void OnLostMouseCapture(object sender, MouseEventArgs e)
            {
                _isMouseDown = false;
                _isDragging = false;
            }

            #endregion
        }
    }
}
