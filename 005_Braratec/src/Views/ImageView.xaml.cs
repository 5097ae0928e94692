/*
 * Shows an image file under pan, pinch-zoom and rotation transforms, with a DrawingSurface
 * overlaid for annotations, and saves a rendered snapshot as a JPEG with an EXIF orientation tag.
 * Changes to ImageSourcePath load the image, and changes to Angle drive both the rotation and the
 * surface's angle. Touch gestures change outerTransform only while the surface is in Select mode.
 * The reset button's visibility is recomputed whenever rotation, pan or zoom moves away from
 * identity. Save relies on GetCacheImage to render the preview first, then copies that file to the
 * user's chosen path and to an app folder.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Braratec.Controls;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Braratec.Views;
public sealed partial class ImageView : UserControl, INotifyPropertyChanged
    {
    /// <summary>
    /// Backing fields that mirror the current surface's undo and redo flags; the public setters
    /// raise PropertyChanged only when the value actually changes.
    /// </summary>
    private bool canUndo;
    private bool canRedo;
    /// <summary>
    /// A minimum of 1 stops pinching from shrinking the content below its unzoomed size; MaxScale
    /// caps zoom at five times.
    /// </summary>
    private const double MinScale = 1d;
    private const double MaxScale = 5d;
    public LanguageViewModel LanguageViewModel { get; set; }
    /// <summary>
    /// The annotation surface currently hosted by this view; AddDrawingSurface can replace it, so
    /// handlers read this field at event time rather than keeping the first instance.
    /// </summary>
    private DrawingSurface writeBoard = new DrawingSurface()
    {
        IsMainBoard = false,
    };
    public ImageView()
        {
        this.InitializeComponent();
        // Adding the surface to the child panel layers the strokes over the image inside the same
        // transformed content.
        this.child.Children.Add(writeBoard);
        LanguageViewModel = Ioc.Default.GetService<LanguageViewModel>();
        // The Loaded handler applies the current ImageSourcePath again and wires the service
        // events once the control is in the tree.
        Loaded += ImageView_Loaded;

        }
    public static readonly DependencyProperty ImageSourcePathProperty =
    DependencyProperty.Register(
        nameof(ImageSourcePath),
        typeof(string),
        typeof(ImageView),
        new PropertyMetadata(string.Empty, OnImageSourcePathChanged));

    public string ImageSourcePath
        {
        get => (string)GetValue(ImageSourcePathProperty);
        set => SetValue(ImageSourcePathProperty, value);
        }

    /// <summary>
    /// Routes the static change callback to the instance; a null or non-string new value reaches
    /// UpdateImageSource as null and clears the image.
    /// </summary>
    private static void OnImageSourcePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        if (d is not ImageView control) return;
        control.UpdateImageSource(e.NewValue as string);
        }

    // ✅ IsReset
    public static readonly DependencyProperty IsResetProperty =
        DependencyProperty.Register(
            nameof(IsReset),
            typeof(bool),
            typeof(ImageView),
            new PropertyMetadata(false, OnIsResetProperty));

    public bool IsReset
        {
        get => (bool)GetValue(IsResetProperty);
        set => SetValue(IsResetProperty, value);
        }

    /// <summary>
    /// Only a change to true resets the view. Dependency property callbacks fire only on a change,
    /// so IsReset must return to false before a later true can reset again.
    /// previewHost_ManipulationDelta sets it back to false on each gesture step.
    /// </summary>
    private static void OnIsResetProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        if (d is not ImageView control) return;

        if (e.NewValue is true)
            control.ReSet();
        }
    public static readonly DependencyProperty ShowResetProperty =
    DependencyProperty.Register(
        nameof(ShowReset),
        typeof(bool),
        typeof(ImageView),
        new PropertyMetadata(false, OnShowResetProperty));

    public bool ShowReset
        {
        get => (bool)GetValue(ShowResetProperty);
        set => SetValue(ShowResetProperty, value);
        }

    /// <summary>
    /// Shows resetgrid when ShowReset is true and collapses it otherwise.
    /// </summary>
    private static void OnShowResetProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        if (d is not ImageView control) return;

        if (e.NewValue is true)
            {
            control.resetgrid.Visibility = Visibility.Visible;
            }
        else
            {
            control.resetgrid.Visibility = Visibility.Collapsed;
            }

        }
    public static readonly DependencyProperty AngleProperty =
    DependencyProperty.Register(
        nameof(Angle),
        typeof(double),
        typeof(ImageView),
        new PropertyMetadata(0d, OnAngleProperty));

    public double Angle
        {
        get => (double)GetValue(AngleProperty);
        set => SetValue(AngleProperty, value);
        }

    /// <summary>
    /// Applies the angle to rotateTransform and passes it to the surface truncated to int, so 45.7
    /// becomes 45. The reset button stays visible while the angle is not a multiple of 360 or any
    /// pan or zoom remains. For example, -90 % 360 is -90 and shows it, while -360 % 360 is 0 and
    /// falls through to the transform check.
    /// </summary>
    private static void OnAngleProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        if (d is not ImageView control) return;

        if (e.NewValue is double angle)
            {
            // 应用旋转
            control.rotateTransform.Angle = angle;
            control.writeBoard.Angle = (int)angle;
            if (control.rotateTransform.Angle % 360 != 0)
                {
                control.reset.Visibility = Visibility.Visible;
                }
            else if (control.outerTransform.TranslateX != 0 ||
                control.outerTransform.TranslateY != 0 ||
                control.outerTransform.ScaleX != 1 ||
                control.outerTransform.ScaleY != 1)
                {
                control.reset.Visibility = Visibility.Visible;
                }
            else
                {
                control.reset.Visibility = Visibility.Collapsed;
                }
            }
        }
    public static readonly DependencyProperty ResetVisibilityProperty =
    DependencyProperty.Register(
        nameof(ResetVisibility),
        typeof(Visibility),
        typeof(ImageView),
        new PropertyMetadata(Visibility.Visible));

    public Visibility ResetVisibility
        {
        get => (Visibility)GetValue(ResetVisibilityProperty);
        set => SetValue(ResetVisibilityProperty, value);
        }
    /// <summary>
    /// 设置图源
    /// </summary>
    /// <param name="path"></param>
    private void UpdateImageSource(string? path)
        {
        // img is null before InitializeComponent has built the tree; the Loaded handler calls this
        // again afterwards.
        if (img == null)
            return; // 或者等 Loaded
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
            img.Source = null;
            return;
            }

        if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out var uri))
            {
            img.Source = new BitmapImage(uri);
            }
        else
            {
            img.Source = null;
            }
        }
    /// <summary>
    /// 控件加载完成
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ImageView_Loaded(object sender, RoutedEventArgs e)
        {
        // Unsubscribing first means that unloading and reloading the control cannot attach the
        // service handlers a second time.
        Loaded -= ImageView_Loaded;
        UpdateImageSource(ImageSourcePath);
        // Starts with an empty surface in Select mode, the only mode in which gestures pan and
        // zoom the image.
        writeBoard.Clear(false);
        writeBoard.WriteType = WriteType.Select;
        // These lambdas read the writeBoard field when each event fires, so a surface swapped in
        // by AddDrawingSurface receives later color, thickness and eraser changes. The eraser
        // height is the size scaled by the surface's eraserScale.
        var writeBoardService = Ioc.Default.GetService<IWriteBoardService>();
        writeBoardService.WriteColorChanged += (color) =>
        {
            writeBoard.CurrentColor = color;
        };

        writeBoardService.WriteThicknessChanged += (thickness) =>
        {
            writeBoard.CurrentThickness = thickness;
        };
        writeBoardService.EraserSizeChanged += (size) =>
        {
            writeBoard.EraserWidth = size;
            writeBoard.EraserHeight = size * writeBoard.eraserScale;
        };
        // AddDrawingSurface moves these two subscriptions when the surface is replaced.
        writeBoard.CanRedoChanged += WriteBoard_CanRedoChanged;
        writeBoard.CanUndoChanged += WriteBoard_CanUndoChanged;

        }

    public bool CanUndo
        {
        get => canUndo;
        set
            {
            if (canUndo != value)
                {
                canUndo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
                }
            }
        }
    public bool CanRedo
        {
        get => canRedo;
        set
            {
            if (canRedo != value)
                {
                canRedo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
                }
            }
        }
    /// <summary>
    /// Copies the surface's flag into CanUndo, whose setter notifies bindings.
    /// </summary>
    private void WriteBoard_CanUndoChanged(object sender, EventArgs e)
        {
        // 手动通知
        CanUndo = writeBoard.CanUndo;
        }
    private void WriteBoard_CanRedoChanged(object sender, EventArgs e)
        {
        // 手动通知
        CanRedo = writeBoard.CanRedo;
        }
    // 实现 INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Handles pinch and drag on the preview host. It does nothing unless the surface is in Select
    /// mode, so drawing gestures never move the image.
    /// </summary>
    private void previewHost_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
        {
        if (writeBoard.WriteType != WriteType.Select)
            return;
        IsReset = false;

        // ====== 缩放 + 拖拽控制 ======
        Point previewHostPoint = e.Position;


        // 缩放
        double oldScale = outerTransform.ScaleX;
        // Guards the division by oldScale below against a zero or negative scale.
        if (oldScale <= 0) oldScale = 1.0;

        // The new scale is the old scale times the gesture's scale factor, clamped: 4.5 × 1.2 =
        // 5.4 becomes 5, and 1 × 0.8 becomes 1.
        double newScale = Clamp(oldScale * e.Delta.Scale, MinScale, MaxScale);

        // The zoom math treats the host's midpoint as the point around which outerTransform
        // scales.
        Point center = new Point(previewHost.ActualWidth / 2, previewHost.ActualHeight / 2);


        // 拖動
        outerTransform.TranslateX += e.Delta.Translation.X;
        outerTransform.TranslateY += e.Delta.Translation.Y;

        if (outerTransform.TranslateX != 0 ||
                outerTransform.TranslateY != 0 ||
                outerTransform.ScaleX != 1 ||
                outerTransform.ScaleY != 1)
            {
            reset.Visibility = Visibility.Visible;

            }
        else
            {
            reset.Visibility = Visibility.Collapsed;


            }
        // When the scale is unchanged, for example at a clamp limit or during a pure drag, the
        // gesture is marked handled and the zoom math is skipped.
        if (Math.Abs(newScale - oldScale) < 0.000000001)
            {
            e.Handled = true;
            return;
            }

        // 2) 先算出“进入 transform 之前的布局坐标”
        //    （因为 render transform 不影响布局）
        double prevTX = outerTransform.TranslateX;
        double prevTY = outerTransform.TranslateY;



        // Inverts screen = center + scale·(p − center) + T to find the content point under the
        // finger. With center (200,150), finger (300,150), TX 0 and oldScale 1, px is 300. At
        // newScale 2, TX becomes 300 − (200 + 2·100) = −100, which keeps that point under the
        // finger.
        double px = center.X + (previewHostPoint.X - prevTX - center.X) / oldScale;
        double py = center.Y + (previewHostPoint.Y - prevTY - center.Y) / oldScale;


        // 3) 更新缩放
        outerTransform.ScaleX = newScale;
        outerTransform.ScaleY = newScale;

        // 4) 反推平移，让这一点继续保持在手指下
        outerTransform.TranslateX = previewHostPoint.X - (center.X + newScale * (px - center.X));
        outerTransform.TranslateY = previewHostPoint.Y - (center.Y + newScale * (py - center.Y));

        // Visibility is checked again because the scale and translation changed after the first
        // check.
        if (outerTransform.TranslateX != 0 ||
            outerTransform.TranslateY != 0 ||
            outerTransform.ScaleX != 1 ||
            outerTransform.ScaleY != 1)
            {
            reset.Visibility = Visibility.Visible;

            }
        else
            {
            reset.Visibility = Visibility.Collapsed;

            }
        }
    private static double Clamp(double value, double min, double max)
        {
        if (value < min) return min;
        if (value > max) return max;
        return value;
        }
    /// <summary>
    /// Restores identity pan and zoom and zero rotation. The explicit rotateTransform and
    /// writeBoard assignments matter because setting Angle to 0 raises no callback when Angle is
    /// already 0. scaleTransform, which SetScale controls, is not touched.
    /// </summary>
    private void ReSet()
        {
        outerTransform.ScaleX = 1.0;
        outerTransform.ScaleY = 1.0;
        outerTransform.TranslateX = 0;
        outerTransform.TranslateY = 0;
        Angle = 0;
        rotateTransform.Angle = 0;
        writeBoard.Angle = 0;
        reset.Visibility = Visibility.Collapsed;
        }

    private void Reset_Click(object sender, RoutedEventArgs e)
        {
        ReSet();
        }
    public void InitWriteBoard()
        {
        writeBoard.WriteType = WriteType.Select;
        }
    public void SwitchWriteBoard(WriteType writeType)
        {
        writeBoard.WriteType = writeType;
        }
    public void Undo()
        {
        writeBoard.Undo();
        }
    public void Redo()
        {
        writeBoard.Redo();
        }
    /// <summary>
    /// 清空画板
    /// </summary>
    public void ClearWriteBoard()
        {
        writeBoard.Clear(false);
        }
    /// <summary>
    /// 获取画板
    /// </summary>
    /// <returns></returns>
    public DrawingSurface GetWriteBoard()
        {
        return writeBoard;
        }
    /// <summary>
    /// 保存图片
    /// </summary>
    public async void Save()
        {
        try
            {
            var srcFile = await GetCacheImage();
            if (string.IsNullOrEmpty(srcFile) || !File.Exists(srcFile))
                {
                return; // 没有图片就直接退出
                }
            var destFile = Path.Combine(FolderHelper.PostilFolder(), Path.GetFileName(srcFile));
            if (!writeBoard.HasStrokes())
                {
                destFile = Path.Combine(FolderHelper.PhotoAlbumFolder(), Path.GetFileName(srcFile));
                }

            // With angles produced by Rotate, the cast sees 0, -90, -180 or -270.
            ushort exif = ExifHelper.MapToExifOrientation((int)Angle, false, false);
            var filePath = FileTool.ShowSaveImageFileDialog(srcFile);
            if (!string.IsNullOrEmpty(filePath))
                {
                if (File.Exists(filePath))
                    {
                    File.Delete(filePath);
                    }
                File.Copy(srcFile, filePath);
                await ExifHelper.TryWriteOrientationAsync(filePath, exif);

                // File.Copy without overwrite throws if destFile already exists; the catch below
                // logs that.
                File.Copy(srcFile, destFile);
                File.Delete(srcFile);
                toast.ShowToast();
                }
            }
        catch (Exception ex)
            {
            ex.LogError();
            }
        }

    /// <summary>
    /// 保存图片缓存
    /// </summary>
    /// <returns></returns>
    public async Task<string> GetCacheImage()
        {
        try
            {
            // Renders the preview element to a bitmap, encodes it as JPEG at 96 DPI and tags the
            // file with the EXIF orientation for the current Angle. It returns the file path, or
            // an empty string after logging any failure. The name from GetCacheImageNameJpg is
            // opened directly as the output path.
            string fileName = FolderHelper.GetCacheImageNameJpg();
            var destFile = Path.Combine(FolderHelper.PostilFolder(), Path.GetFileName(fileName));
            var renderBitmap = new RenderTargetBitmap();
            await renderBitmap.RenderAsync(preview);

            var pixelBuffer = await renderBitmap.GetPixelsAsync();

            using (var fileStream = new FileStream(
                fileName,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None))
            using (var stream = fileStream.AsRandomAccessStream())
                {
                var encoder = await BitmapEncoder.CreateAsync(
                    BitmapEncoder.JpegEncoderId,
                    stream);

                // Bgra8 with premultiplied alpha matches the pixel layout that GetPixelsAsync
                // returns from a RenderTargetBitmap.
                encoder.SetPixelData(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Premultiplied,
                    (uint)renderBitmap.PixelWidth,
                    (uint)renderBitmap.PixelHeight,
                    96,
                    96,
                    pixelBuffer.ToArray());

                // The encoder must flush before the streams are disposed, and the orientation is
                // written only after the using block has closed the file.
                await encoder.FlushAsync();
                }

            //  ⭐ 写入 EXIF Orientation
            ushort exif = ExifHelper.MapToExifOrientation((int)Angle ,false, false);


            await ExifHelper.TryWriteOrientationAsync(fileName, exif);

            return fileName;
            }
        catch (Exception ex)
            {
            ex.LogError();
            }
        return string.Empty;
        }

    /// <summary>
    /// 拿到画图控件
    /// </summary>
    /// <returns></returns>
    public DrawingSurface RemoveDrawingSurface()
        {
        // Switches the surface to Select mode and detaches everything from the child panel so the
        // caller can host the surface elsewhere. This view keeps its undo and redo subscriptions
        // to it.
        writeBoard.WriteType = WriteType.Select;
        this.child.Children.Clear();
        return writeBoard;
        }
    /// <summary>
    /// 添加画图控件
    /// </summary>
    /// <param name="drawingSurface"></param>
    public void AddDrawingSurface(DrawingSurface drawingSurface)
        {
        // Moves the undo and redo handlers from the old surface to the new one so the old surface
        // no longer updates this view. The flags are then synced at once because the swap itself
        // raises no change event.
        writeBoard.CanRedoChanged -= WriteBoard_CanRedoChanged;
        writeBoard.CanUndoChanged -= WriteBoard_CanUndoChanged;
        this.writeBoard = drawingSurface;
        writeBoard.CanRedoChanged += WriteBoard_CanRedoChanged;
        writeBoard.CanUndoChanged += WriteBoard_CanUndoChanged;
        CanUndo = writeBoard.CanUndo;
        CanRedo = writeBoard.CanRedo;
        this.child.Children.Add(writeBoard);
        }

    /// <summary>
    /// 设置缩放
    /// </summary>
    /// <param name="scale"></param>
    public void SetScale(double scale)
        {
        // Sets scaleTransform, which is separate from the pinch-zoom on outerTransform; ReSet
        // leaves it as it is.
        this.scaleTransform.ScaleX = scale;
        this.scaleTransform.ScaleY = scale;
        }
    /// <summary>
    /// 获取缩放级别
    /// </summary>
    public double GetScale()
        {
        return this.scaleTransform.ScaleX;
        }
    /// <summary>
    /// 控件下一个图源执行旋转
    /// </summary>
    public void Rotate()
        {
        // Each call subtracts 90 degrees, cycling 0 → -90 → -180 → -270 → 0, because -360 % 360 is
        // 0. Setting Angle runs OnAngleProperty, which rotates the image and the surface together.
        Angle = (Angle-90) % 360;

        }
    }
