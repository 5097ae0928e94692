/*
 * Shows one image full screen for annotation inside a window that can have a native owner. The
 * constructor sets the presenter, icon and language DataContext, then defers work to the root's
 * first Loaded event, which focuses the root, scales the layout and loads the image into img. The
 * toolbar handlers forward to img: tool mode, undo/redo, rotate, save and clear. Tool popups are
 * positioned by hand above their buttons.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Models;
using Braratec.Shared.Helpers;
using Braratec.ViewModels;

namespace Braratec.Views.Wins;

public sealed partial class PreviewWindow : Window
{
    /// <summary>
    /// Image path kept from construction until Loaded, when Load reads it.
    /// </summary>
    private string photo;

    public PreviewWindow(string imagePath)
    {
        this.InitializeComponent();
        photo = imagePath;
        var presenter = FullScreenPresenter.Create();
        this.AppWindow.SetPresenter(presenter);
        this.AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "logo.ico"));

        if (this.Content is FrameworkElement root)
        {
            root.DataContext = Ioc.Default.GetService<LanguageViewModel>();

            // Scaling reads the content's actual size, which is only meaningful after layout, so
            // the work waits for Loaded.
            root.Loaded += Root_Loaded;
        }
    }

    private void Root_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.Content is FrameworkElement frameworkElement)
        {
            // Unsubscribing makes the setup run only on the first Loaded.
            frameworkElement.Loaded -= Root_Loaded;
            frameworkElement.Focus(FocusState.Pointer);
        }
        ApplyAutoScale();
        Load(photo);
    }

    private void ApplyAutoScale()
    {
        // Here root is the member element, not the constructor's local of the same name.
        if (root == null) return;

        // The factors cancel: ScaleX = contentWidth / Width / (DefaultWidth / Width) =
        // contentWidth / DefaultWidth, so 1280 px of content over a 1920 default gives 0.667.
        double scaleXFactor = DpiUtils.DefaultWidth / DpiUtils.Width;
        double scaleYFactor = DpiUtils.DefaultHeight / DpiUtils.Height;

        // Root is laid out at the default size and then stretched to fill the window.
        root.Width = DpiUtils.DefaultWidth;
        root.Height = DpiUtils.DefaultHeight;
        // A top-left origin keeps the scaled root anchored where it is aligned.
        root.RenderTransformOrigin = new Windows.Foundation.Point(0, 0);
        // root is aligned Left/Top inside the window's Grid: the window's size is its Content's
        var content = (FrameworkElement)this.Content;
        root.RenderTransform = new ScaleTransform
        {
            ScaleX = content.ActualWidth / DpiUtils.Width / scaleXFactor,
            ScaleY = content.ActualHeight / DpiUtils.Height / scaleYFactor
        };
    }

    public static PreviewWindow CreateWithOwner(IntPtr owner, string imagePath)
    {
        var window = new PreviewWindow(imagePath);
        // Gets the native handle of this window so the owner can be set on it.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
        OwnerHelper.SetOwner(hwnd, owner);
        return window;
    }

    private void Load(string _photo)
    {
        // Only the select button is checked here; img's mode is not changed.
        selectBtn.IsChecked = true;
        photo = _photo;
        // An empty or missing file leaves the image unset.
        if (!string.IsNullOrEmpty(photo) && File.Exists(photo))
        {
            img.ImageSourcePath = photo;
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        img.Save();
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
        img.SwitchWriteBoard(WriteType.Select);
    }

    private void Write_Click(object sender, RoutedEventArgs e)
    {
        img.SwitchWriteBoard(WriteType.Write);
    }

    private void Erase_Click(object sender, RoutedEventArgs e)
    {
        img.SwitchWriteBoard(WriteType.Erase);
    }

    private void Undo_Click(object sender, RoutedEventArgs e)
    {
        img.Undo();
    }

    private void Redo_Click(object sender, RoutedEventArgs e)
    {
        img.Redo();
    }

    private void EraseControl_ClearAllClicked(object sender, EventArgs e)
    {
        // The callback closes both popups whatever the answer, and clears annotations only when r
        // is true.
        control.Content = new TipControl(LanguageExtension.Language("提示"), LanguageExtension.Language("是否清空当前画面内所有批注内容"), (r) =>
        {
            erasePopup.IsOpen = false;
            clearAllPopup.IsOpen = false;
            if (r)
            {
                img.ClearWriteBoard();
            }
        });
        this.clearAllPopup.IsOpen = true;
    }

    private void OpenPopupAtElement(Popup popup, FrameworkElement target, bool preferredBelow, double extraYOffset)
    {
        if (popup == null || target == null)
        {
            return;
        }

        popup.XamlRoot = target.XamlRoot;
        // The offsets computed below are in the root's coordinates, so no element-relative
        // placement is kept.
        popup.PlacementTarget = null;

        var popupRoot = popup.XamlRoot?.Content;
        if (popupRoot == null)
        {
            return;
        }

        var popupDesiredSize = new Windows.Foundation.Size(0, 0);
        if (popup.Child is FrameworkElement popupChild)
        {
            // Measuring with unbounded space gives the popup's natural size before it is shown.
            popupChild.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            popupDesiredSize = popupChild.DesiredSize;
        }

        var transform = target.TransformToVisual(popupRoot);
        // Mapping both corners gives the target's position and size as seen by the root, including
        // any scaling.
        var topLeft = transform.TransformPoint(new Windows.Foundation.Point(0, 0));
        var bottomRight = transform.TransformPoint(new Windows.Foundation.Point(target.ActualWidth, target.ActualHeight));
        var targetWidth = bottomRight.X - topLeft.X;
        var targetHeight = bottomRight.Y - topLeft.Y;

        // The popup is centered over the target: at x=100, width 40, with a 120-wide popup, the
        // offset is 100 + (40 − 120) / 2 = 60.
        popup.HorizontalOffset = topLeft.X + (targetWidth - popupDesiredSize.Width) / 2;
        if (preferredBelow)
        {
            popup.VerticalOffset = topLeft.Y + targetHeight + extraYOffset;
        }
        else
        {
            // For placement above: top 500, popup height 200, extra −20 gives 280, which leaves a
            // 20-px gap.
            popup.VerticalOffset = topLeft.Y - popupDesiredSize.Height + extraYOffset;
        }

        // Closing first makes an already open popup reappear at the new offsets.
        if (popup.IsOpen)
        {
            popup.IsOpen = false;
        }
        popup.IsOpen = true;
    }

    private void OpenWritePopup_Click(object sender, RoutedEventArgs e)
    {
        // A −20 offset lifts the popup 20 px above the button.
        OpenPopupAtElement(writePopup, writeBtn, false, -20);
    }

    private void OpenErasePopup_Click(object sender, RoutedEventArgs e)
    {
        OpenPopupAtElement(erasePopup, eraseBtn, false, -20);
    }

    private void Rotate_Click(object sender, RoutedEventArgs e)
    {
        img.Rotate();
    }
}
