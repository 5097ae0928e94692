/*
 * Runs the application's main full-screen window, which hosts the camera preview, the annotation
 * board and the popups for photos, updates, exit, time-lapse and comparison teaching. The
 * constructor sets the presenter and icon, wires the camera-loaded handler and installs a
 * MainViewModel as the root DataContext. Root_Loaded runs once and then applies scaling, starts
 * the update check and subscribes to the write-board and picture services. Most buttons show a
 * popup, either by setting Visibility or IsOpen, and its callback hides it again. Pinch and pan on
 * the preview host change outerTransform, but only while the board is in Select mode.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Braratec.Controls.PhotoFrames;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.Shared.Interfaces;
using Braratec.ViewModels;
using Braratec.Views;
using Windows.Foundation;

namespace Braratec;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Created once and applied in the constructor, so the window is full screen from the start.
    /// </summary>
    private readonly FullScreenPresenter _fullScreenPresenter;
    /// <summary>
    /// Created in the constructor only when Content is a FrameworkElement; the handlers below
    /// dereference it without a null check, except Exit_Click.
    /// </summary>
    private MainViewModel mainViewModel;
    private bool _isFocusZoomAnimating;
    /// <summary>
    /// Bounds for the preview pinch zoom: never smaller than original size, never more than five
    /// times larger.
    /// </summary>
    private const double MinScale = 1d;
    private const double MaxScale = 5d;

    /// <summary>
    /// Win32 system-command message and its minimize command, sent together by Min_Click.
    /// </summary>
    private const int WM_SYSCOMMAND = 0x0112;
    private const int SC_MINIMIZE = 0xF020;

    public MainWindow()
    {
        InitializeComponent();
        _fullScreenPresenter = FullScreenPresenter.Create();
        AppWindow.SetPresenter(_fullScreenPresenter);
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "logo.ico"));

        // The handler hops to the UI thread through DispatcherQueue because it touches writeBoard,
        // mediaPlayerElement and view-model state.
        Ioc.Default.GetService<ICameraService>().CameraLoaded += (_, _) =>
        {
            try
            {
                DispatcherQueue.TryEnqueue(async () =>
                {
                    // The board is cleared at once, then after 1.1 s the camera service's media
                    // player is attached and the element is enabled.
                    writeBoard.Clear(true);
                    await Task.Delay(1100);
                    mediaPlayerElement.SetMediaPlayer(Ioc.Default.GetService<ICameraService>().GetMediaPlayer());
                    mainViewModel.CameraViewModel.MediaElementEnable = true;
                });
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        };

        // Loaded is hooked only here, so the service wiring in Root_Loaded depends on Content
        // being a FrameworkElement.
        if (Content is FrameworkElement content)
        {
            content.DataContext = mainViewModel ??= new MainViewModel();
            content.Loaded += Root_Loaded;
        }
    }

    private void Root_Loaded(object sender, RoutedEventArgs e)
    {
        if (Content is FrameworkElement content)
        {
            // Unhooking first makes the setup run on the first load only; a second Loaded would
            // otherwise add duplicate service subscriptions.
            content.Loaded -= Root_Loaded;
        }

        ApplyAutoScale();
        // The update check starts on the thread pool; ToUpdate returns to the UI thread itself
        // before touching any popup.
        Task.Run(() => ToUpdate());

        Ioc.Default.GetService<IWriteBoardService>().WriteColorChanged += color =>
        {
            writeBoard.CurrentColor = color;
        };
        Ioc.Default.GetService<IWriteBoardService>().WriteThicknessChanged += thickness =>
        {
            writeBoard.CurrentThickness = thickness;
        };
        Ioc.Default.GetService<IWriteBoardService>().EraserSizeChanged += size =>
        {
            writeBoard.EraserWidth = size;
            // Eraser height follows width by eraserScale, e.g. size 20 with scale 1.5 gives 20 ×
            // 30.
            writeBoard.EraserHeight = size * writeBoard.eraserScale;
        };

        Ioc.Default.GetService<IPictureService>().OpenPhotoAlbumChanged += MainWindow_OpenPhotoAlbumChanged;
        Ioc.Default.GetService<IPictureService>().OpenPreviewPictureChanged += MainWindow_OpenPreviewPictureChanged;
        // 相册缩略图：打开窗口内相册
        photoAlbum.Tapped += (_, _) => Ioc.Default.GetService<IPictureService>().OpenPhotoAlbum();
        // Hands the window's toast control to the view model so it can show messages.
        mainViewModel._toast = toast;
    }

    /// <summary>
    /// 按默认分辨率自动缩放界面
    /// </summary>
    private void ApplyAutoScale()
    {
        if (root == null)
        {
            return;
        }

        // Root is pinned to the design size and then scaled back to fit. The ratios cancel, so
        // ScaleX works out to ActualWidth / DefaultWidth; e.g. a 2560-wide layout on a 1920 design
        // gives 1.333. ActualWidth here is still the size from the layout pass that raised Loaded,
        // and the (0,0) origin grows the content from the top-left corner.
        double widthRatio = DpiUtils.DefaultWidth / DpiUtils.Width;
        double heightRatio = DpiUtils.DefaultHeight / DpiUtils.Height;
        root.Width = DpiUtils.DefaultWidth;
        root.Height = DpiUtils.DefaultHeight;
        root.RenderTransformOrigin = new Point(0, 0);
        root.RenderTransform = new ScaleTransform
        {
            ScaleX = root.ActualWidth / DpiUtils.Width / widthRatio,
            ScaleY = root.ActualHeight / DpiUtils.Height / heightRatio
        };
    }

    private void Min_Click(object sender, RoutedEventArgs e)
    {
        // Asks the OS to minimize this window through its native handle.
        Win32Api.SendMessage(WinRT.Interop.WindowNative.GetWindowHandle(this), WM_SYSCOMMAND, SC_MINIMIZE, 0);
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        // The confirmation popup is hidden on either answer. On confirm, after a 200 ms pause, the
        // view model's exit work is awaited and the process then ends with code 0.
        tipContent.Content = new ExitControl(async result =>
        {
            tipPopup.Visibility = Visibility.Collapsed;
            if (result)
            {
                await Task.Delay(200);
                if (mainViewModel != null)
                {
                    await mainViewModel.ExitCheckedAsync();
                }
                Environment.Exit(0);
            }
        });
        tipPopup.Visibility = Visibility.Visible;
    }

    private void root_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Any press on the root closes the view model's popup.
        mainViewModel.IsOpenPopup = false;
    }

    private void ClosePopup_Click(object sender, RoutedEventArgs e)
    {
        mainViewModel.IsOpenPopup = false;
    }

    private void border_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Marks the press handled so it stops bubbling to ancestor PointerPressed handlers such as
        // the root's.
        e.Handled = true;
    }

    private void TimeLapsePhoto_Checked(object sender, RoutedEventArgs e)
    {
        // The callback's Item1 is the confirm flag and Item2 is the argument passed to the
        // countdown command.
        tipBackCloseContent.Content = new TimeLapsePhotoControl(result =>
        {
            tipBackClosePopup.Visibility = Visibility.Collapsed;
            if (result.Item1)
            {
                mainViewModel.StartLaterPhotoCountdownCommand.Execute(result.Item2);
            }
        });
        tipBackClosePopup.Visibility = Visibility.Visible;
    }

    private void PhotoAlbum_Click(object sender, RoutedEventArgs e)
    {
        Ioc.Default.GetService<IPhotoService>().OpenPhotoAlbumWindow(WinRT.Interop.WindowNative.GetWindowHandle(this));
    }

    /// <summary>
    /// 检查更新
    /// </summary>
    private async void ToUpdate()
    {
        // A null result means there is nothing to show.
        var result = await UpdateHelper.CheckUpdateVersion();
        if (result != null)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // Auto-update on with a non-mandatory update keeps the popup hidden; a mandatory
                // update or disabled auto-update shows it.
                if (Ioc.Default.GetService<CameraIni>().AutoUpdate && !result.IsConstraint)
                {
                    updatePopup.Visibility = Visibility.Collapsed;
                }
                else
                {
                    updatePopup.Visibility = Visibility.Visible;
                }

                // The null check makes the subscription and the UpdateControl be created only on
                // the first result, so later checks do not stack handlers.
                if (updateContent.Content == null)
                {
                    Ioc.Default.GetService<IUpdateService>().UpdateStateChanged += () =>
                    {
                        updatePopup.Visibility = Visibility.Visible;
                    };
                    updateContent.Content = new UpdateControl(result, r =>
                    {
                        updatePopup.Visibility = Visibility.Collapsed;
                    });
                }
            });
        }
    }

    /// <summary>
    /// 预览区域平移 / 双指缩放（以手势中心为缩放中心）
    /// </summary>
    private void previewHost_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
    {
        // Outside Select mode the gesture belongs to the drawing board, so the preview is left
        // unchanged.
        if (writeBoard.WriteType != WriteType.Select)
        {
            return;
        }

        var position = e.Position;
        double oldScale = outerTransform.ScaleX;
        // A zero or negative scale would break the division below, so it is treated as 1.
        if (oldScale <= 0d)
        {
            oldScale = 1d;
        }

        // e.g. scale 2 with pinch delta 3 gives 6, which is clamped to 5.
        double newScale = Clamp(oldScale * e.Delta.Scale, MinScale, MaxScale);
        var center = new Point(previewHost.ActualWidth * 0.5, previewHost.ActualHeight * 0.5);

        // The pan is applied before the zoom math, so the translation read below already includes
        // it.
        outerTransform.TranslateX += e.Delta.Translation.X;
        outerTransform.TranslateY += e.Delta.Translation.Y;

        // When the scale is unchanged, e.g. pinching past a limit or a pure pan, only the
        // translation applies.
        if (Math.Abs(newScale - oldScale) < 1e-9)
        {
            e.Handled = true;
            return;
        }

        double translateX = outerTransform.TranslateX;
        double translateY = outerTransform.TranslateY;
        // These lines invert screen = T + c + s·(local − c) to find the content point under the
        // finger, then solve for a new T that keeps it there. Example: center 100, T 0, old scale
        // 1, finger at 150, new scale 2 gives local 150 and TranslateX −50, and −50 + 100 + 2·50 =
        // 150.
        double localX = center.X + (position.X - translateX - center.X) / oldScale;
        double localY = center.Y + (position.Y - translateY - center.Y) / oldScale;

        outerTransform.ScaleX = newScale;
        outerTransform.ScaleY = newScale;
        outerTransform.TranslateX = position.X - (center.X + newScale * (localX - center.X));
        outerTransform.TranslateY = position.Y - (center.Y + newScale * (localY - center.Y));
        e.Handled = true;
    }

    private static double Clamp(double value, double min, double max)
    {
        if (value < min)
        {
            return min;
        }
        if (value > max)
        {
            return max;
        }
        return value;
    }

    private void previewHost_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
    {
    }

    private void StartFocus_Click(object sender, RoutedEventArgs e)
    {
        // The pulse runs only when a camera is selected and it reports no focus support.
        if (mainViewModel.CameraViewModel.CurrentCamera != null && !mainViewModel.CameraViewModel.CurrentCamera.CameraSettings.FocusSetting.Supported)
        {
            PulseStoryboard.Begin();
        }
    }

    private void tipBackClosePopup_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        tipBackClosePopup.Visibility = Visibility.Collapsed;
    }

    private void tipBackCloseBorder_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        e.Handled = true;
    }

    private void Undo_Click(object sender, RoutedEventArgs e)
    {
        writeBoard.Undo();
    }

    private void SettingControl_AboutClicked(object sender, EventArgs e)
    {
        mainViewModel.IsOpenPopup = false;
        aboutContent.Content = new AboutControl(result =>
        {
            aboutPopup.Visibility = Visibility.Collapsed;
        });
        aboutPopup.Visibility = Visibility.Visible;
    }

    private void Redo_Click(object sender, RoutedEventArgs e)
    {
        writeBoard.Redo();
    }

    private void OpenWritePopup_Click(object sender, RoutedEventArgs e)
    {
        // With -30 the popup sits 30 px higher than flush above the write button.
        OpenPopupAtElement(writePopup, writeBtn, false, -30d);
    }

    /// <summary>
    /// 在目标控件上方（或下方）水平居中打开弹出框
    /// </summary>
    private void OpenPopupAtElement(Popup popup, FrameworkElement target, bool preferredBelow, double extraYOffset)
    {
        if (popup == null || target == null)
        {
            return;
        }

        popup.XamlRoot = target.XamlRoot;
        // Clearing PlacementTarget makes the offsets relative to the XamlRoot content, which is
        // what the math below computes.
        popup.PlacementTarget = null;
        var rootElement = popup.XamlRoot?.Content;
        if (rootElement == null)
        {
            return;
        }

        var popupSize = new Size(0, 0);
        if (popup.Child is FrameworkElement child)
        {
            // Measuring with unlimited space gives the child's natural size before the popup
            // opens.
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            popupSize = child.DesiredSize;
        }

        // Both corners are transformed, so the width and height include root's scale transform.
        var transform = target.TransformToVisual(rootElement);
        var topLeft = transform.TransformPoint(new Point(0, 0));
        var bottomRight = transform.TransformPoint(new Point(target.ActualWidth, target.ActualHeight));
        double targetWidth = bottomRight.X - topLeft.X;
        double targetHeight = bottomRight.Y - topLeft.Y;

        // Centers horizontally, e.g. a target at x 500 with width 60 and a popup width of 200
        // gives 430; a negative result is pinned to 0.
        double horizontalOffset = topLeft.X + (targetWidth - popupSize.Width) / 2d;
        popup.HorizontalOffset = horizontalOffset > 0d ? horizontalOffset : 0d;
        if (preferredBelow)
        {
            popup.VerticalOffset = topLeft.Y + targetHeight + extraYOffset;
        }
        else
        {
            popup.VerticalOffset = topLeft.Y - popupSize.Height + extraYOffset;
        }

        // Closing first means a repeated click reopens the popup at the new offsets.
        if (popup.IsOpen)
        {
            popup.IsOpen = false;
        }
        popup.IsOpen = true;
    }

    private void OpenErasePopup_Click(object sender, RoutedEventArgs e)
    {
        OpenPopupAtElement(erasePopup, eraseBtn, false, -30d);
    }

    private void EraseControl_ClearAllClicked(object sender, EventArgs e)
    {
        // Both popups close on either answer; the board is cleared only on yes.
        control.Content = new TipControl(LanguageExtension.Language("提示"), LanguageExtension.Language("是否清空当前画面内所有批注内容"), r =>
        {
            erasePopup.IsOpen = false;
            clearAllPopup.IsOpen = false;
            if (r)
            {
                writeBoard.Clear(false);
            }
        });
        clearAllPopup.IsOpen = true;
    }

    private void DuibiTeaching_Click(object sender, RoutedEventArgs e)
    {
        // When the comparison control reports IsReset, the layout chooser opens above its button;
        // otherwise the teaching popup opens directly.
        if (duibiTeachingControl.IsReset)
        {
            OpenPopupAtElement(duibiPopup, duibiBtn, false, -30d);
            return;
        }
        duibiteachingPopup.IsOpen = true;
    }

    private void DuibiControl_CloseClicked(object sender, EventArgs e)
    {
        duibiPopup.IsOpen = false;
    }

    private void DuibiControl_LayoutClicked(object sender, int e)
    {
        duibiPopup.IsOpen = false;
        // The chosen layout index is applied before the teaching popup is shown.
        duibiTeachingControl.SwitchLayout(e);
        duibiteachingPopup.IsOpen = true;
    }

    private void DuibiTeachingControl_DuibiTeachingResult(object sender, bool e)
    {
        duibiteachingPopup.IsOpen = false;
    }

    private void settingBtn_Click(object sender, RoutedEventArgs e)
    {
        setting.CloseAllTip();
    }

    private void PhotoAlbumControl_CloseClicked(object sender, EventArgs e)
    {
        photosPopup.IsOpen = false;
    }

    private void previewPictureControl_CloseClicked(object sender, EventArgs e)
    {
        photopreviewPopup.IsOpen = false;
    }

    private void MainWindow_OpenPreviewPictureChanged(object sender, string e)
    {
        // Closing before loading means a preview that is already open is reopened with the new
        // picture.
        photopreviewPopup.IsOpen = false;
        previewPictureControl.Load(e);
        photopreviewPopup.IsOpen = true;
    }

    private void MainWindow_OpenPhotoAlbumChanged(object sender, EventArgs e)
    {
        photopreviewPopup.IsOpen = false;
        // The album popup is closed and reopened, then its content reloads with Load(false).
        photosPopup.IsOpen = false;
        photosPopup.IsOpen = true;
        photoAlbumControl.Load(false);
    }

    private void PhotoFrame_Click(object sender, RoutedEventArgs e)
    {
        // Opens a separate photo-frame window owned by this window's handle.
        PhotoFrameWindow.CreateWithOwner(WinRT.Interop.WindowNative.GetWindowHandle(this));
    }

    private void photoFrameView_CloseClicked(object sender, EventArgs e)
    {
        photoFramePopup.IsOpen = false;
    }

    private void Transfer_Click(object sender, RoutedEventArgs e)
    {
        var handle = WinRT.Interop.WindowNative.GetWindowHandle(this);
        Ioc.Default.GetService<INetworkService>();
        // The transfer view is opened with this window's handle.
        Ioc.Default.GetService<IPhotoService>().OpenTransferView(handle);
    }

    private void writeBoard_CanRedoChanged(object sender, EventArgs e)
    {
        // The button state mirrors the sender's CanRedo, so the sender is expected to be the
        // DrawingSurface.
        redoBtn.IsEnabled = (sender as DrawingSurface).CanRedo;
    }

    private void writeBoard_CanUndoChanged(object sender, EventArgs e)
    {
        undoBtn.IsEnabled = (sender as DrawingSurface).CanUndo;
    }
}
