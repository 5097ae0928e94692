/*
 * A WinUI control for comparison teaching that keeps an observable list of comparison slots sized
 * by SwitchLayout, one shared annotation board, and tool buttons that switch the board's mode. The
 * board's colour, thickness and eraser size follow events from IWriteBoardService. Each per-slot
 * handler first stores its slot in _duibiImage and refreshes imageView from that item's container,
 * so later popup callbacks (album pick, maximized preview close) act on that slot. Save_Click
 * renders saveGrid to a cached PNG and copies it to a chosen path and to an annotation or
 * photo-album folder. Reset empties the slots and strokes and raises DuibiTeachingResult with
 * true.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.Shared.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;



#pragma warning disable CS8618, CS1591
namespace Braratec.Views
{
    /// <summary>
    /// 对比教学控件
    /// </summary>
    public sealed partial class DuibiTeachingControl : UserControl
    {
        /// <summary>
        /// 当前选中的对比图
        /// </summary>
        private DuibiImage _duibiImage;
        /// <summary>
        /// 当前选中的影像图控件
        /// </summary>
        private ImageView imageView;

        /// <summary>
        /// 对比教学结果 
        /// 成功 true
        /// 失败 false
        /// </summary>
        public event EventHandler<bool> DuibiTeachingResult;

        /// <summary>
        /// 是否重置教学
        /// </summary>
        public bool IsReset = true;
        /// <summary>
        /// 构造
        /// </summary>
        public DuibiTeachingControl()
        {
            this.InitializeComponent();
            // On each language change, the caption of every slot then in Images is refreshed;
            // slots added later get their caption from DuibiImage itself.
            Ioc.Default.GetService<ILanguageService>().LanguageChanged += (s, e) =>
            {
                foreach (var item in Images)
                {
                    item.AddText = LanguageExtension.Language("添加对比内容");

                }
            };
            // The board starts in select mode, the same state ReSet returns to.
            writeBoard.IsMainBoard = false;
            writeBoard.WriteType = WriteType.Select;
            // Service subscriptions wait for Loaded, and the handler removes itself first, so they
            // attach once even if the control is loaded again.
            Loaded += DuibiTeachingControl_Loaded;
        }

        /// <summary>
        /// 对比框集合 
        /// </summary>
        public ObservableCollection<DuibiImage> Images { get; set; } = new ObservableCollection<DuibiImage>();


        /// <summary>
        /// 切换布局
        /// </summary>
        /// <param name="mode">布局类型</param>
        public void SwitchLayout(int mode)
        {
            // Any layout change marks the view as in use; only Reset_Click sets IsReset back to
            // true.
            IsReset = false;
            // 更新对比框布局
            while (Images.Count > mode)
            {
                // Slots are trimmed from the end so the leading slots keep their images: mode 2
                // with 4 slots removes indexes 3 then 2, mode 4 with 2 slots appends two empty
                // slots, and mode 0 empties the list.
                Images.RemoveAt(Images.Count - 1);
            }
            while (Images.Count < mode)
            {
                Images.Add(new DuibiImage());
            }
        }

        /// <summary>
        /// 控件初始化事件
        /// </summary>
        private void DuibiTeachingControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DuibiTeachingControl_Loaded;

            IWriteBoardService writeBoardService = Ioc.Default.GetService<IWriteBoardService>();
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
                // Height is the size times eraserScale, so size 20 with a scale of 1.5 gives a 20
                // by 30 eraser.
                writeBoard.EraserHeight = size * writeBoard.eraserScale;
            };


        }

        /// <summary>
        /// 保存教学对比图
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    // Disabling the button blocks a second save while the awaits below run, and
                    // collapsing each slot's tools keeps them out of the rendered image; the
                    // finally block restores both even on failure.
                    button.IsEnabled = false;
                    foreach (var item in Images)
                    {
                        item.ShowTools = Visibility.Collapsed;
                    }
                }
                
                // filePath is a temporary cache file; the album copy reuses its file name.
                string filePath = FolderHelper.GetCacheImageName();

                string albumFilePath = Path.Combine(FolderHelper.PostilFolder(), Path.GetFileName(filePath));
                // A board with strokes sends the album copy to PostilFolder, an empty board to
                // PhotoAlbumFolder.
                if (!writeBoard.HasStrokes())
                {
                    albumFilePath = Path.Combine(FolderHelper.PhotoAlbumFolder(), Path.GetFileName(filePath));
                }
                var targetBitmap = new RenderTargetBitmap();
                // RenderTargetBitmap captures saveGrid at its rendered pixel size and returns
                // BGRA8 premultiplied pixels, which is why that format is passed to the encoder
                // below.
                await targetBitmap.RenderAsync(saveGrid);
                var pixelBuffer = await targetBitmap.GetPixelsAsync();
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var ras = fileStream.AsRandomAccessStream();
                    var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, ras);

                    // The pixel data is written at 96 DPI with the bitmap's own width and height.
                    encoder.SetPixelData(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Premultiplied,
                        (uint)targetBitmap.PixelWidth,
                        (uint)targetBitmap.PixelHeight,
                        96, 96,
                        pixelBuffer.ToArray());

                    // FlushAsync writes the PNG before the using block closes the stream, so the
                    // file is complete before it is copied.
                    await encoder.FlushAsync();
                }

                // 保存
                
                string ret = Braratec.Controls.FileTool.ShowSavePngFileDialog(filePath);
                // An empty result means the save dialog gave no path; only a chosen path leads to
                // the copies.
                if (!string.IsNullOrEmpty(ret))
                {
                    if (File.Exists(ret))
                    {
                        // File.Copy without overwrite throws when the target exists, so an
                        // existing file at the chosen path is deleted first.
                        File.Delete(ret);
                    }
                    File.Copy(filePath, ret);
                    File.Copy(filePath, albumFilePath);
                    File.Delete(filePath);
                    toast.ShowToast("",false);
                
                }
                
            }
            catch (Exception ex)
            {
                // Errors from rendering, encoding or copying are logged here, since an async void
                // handler has no caller to receive them.
                ex.LogError();
            }
            finally
            {
                foreach (var item in Images)
                {
                    item.ShowTools = Visibility.Visible;
                }
                if (sender is Button button)
                {
                    button.IsEnabled = true;
                }
                
            }
        }

        /// <summary>
        /// 批注类型 选择
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            writeBoard.WriteType = WriteType.Select;
        }
        /// <summary>
        /// 批注类型 画刷
        /// </summary>
        private void Write_Click(object sender, RoutedEventArgs e)
        {
            writeBoard.WriteType = WriteType.Write;
        }
        /// <summary>
        /// 批注类型 橡皮
        /// </summary>
        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            writeBoard.WriteType = WriteType.Erase;
        }
        /// <summary>
        /// 撤销上一步
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            writeBoard.Undo();
        }
        /// <summary>
        /// 恢复上一步
        /// </summary>
        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            writeBoard.Redo();
        }

        private void OpenWritePopup_Click(object sender, RoutedEventArgs e)
        {
            // Popups open centred above their button and raised another 20 pixels; the same
            // placement serves the erase and layout popups.
            OpenPopupAtElement(writePopup, writeBtn, preferredBelow: false, extraYOffset: -20);
        }

        private void OpenErasePopup_Click(object sender, RoutedEventArgs e)
        {
            OpenPopupAtElement(erasePopup, eraseBtn, preferredBelow: false, extraYOffset: -20);
        }

        private void EraseControl_ClearAllClicked(object sender, EventArgs e)
        {
            // The prompt's callback closes both popups whatever the answer and clears the board
            // only when r is true.
            control.Content = new TipControl(LanguageExtension.Language("提示"), LanguageExtension.Language("是否清空当前画面内所有批注内容"), (r) =>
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
        private void OpenPopupAtElement(Popup popup, FrameworkElement target, bool preferredBelow, double extraYOffset)
        {
            // Places a popup by hand in root coordinates, centred over target horizontally and
            // above or below it vertically.
            if (popup == null || target == null) return;

            // 确保popup使用正确的XamlRoot
            popup.XamlRoot = target.XamlRoot;
            // PlacementTarget is cleared so the offsets computed here decide where the popup
            // appears.
            popup.PlacementTarget = null;
            var rootElement = popup.XamlRoot?.Content;
            if (rootElement == null) return;

            // 获取popup实际尺寸
            Windows.Foundation.Size popupSize = new Windows.Foundation.Size(0, 0);
            if (popup.Child is FrameworkElement popupChild)
            {
                // Measuring with unbounded size gives the child's desired size before it is shown;
                // a popup without a FrameworkElement child is treated as 0 by 0.
                popupChild.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
                popupSize = popupChild.DesiredSize;
            }

            var transform = target.TransformToVisual(rootElement);
            var topLeft = transform.TransformPoint(new Windows.Foundation.Point(0, 0));
            var bottomRight = transform.TransformPoint(new Windows.Foundation.Point(target.ActualWidth, target.ActualHeight));
            var elementWidth = bottomRight.X - topLeft.X;
            var elementHeight = bottomRight.Y - topLeft.Y;
             
            // 水平居中popup
            double popupX = topLeft.X + (elementWidth - popupSize.Width) / 2;

            // Example: a button at x 100 and 40 wide with a 200-wide popup gives 100 + (40 - 200)
            // / 2 = 20; a negative result is clamped to 0 so the popup is not pushed past the left
            // edge.
            popup.HorizontalOffset = popupX > 0 ? popupX : 0;

            // 垂直方向处理
            if (preferredBelow)
            {
                popup.VerticalOffset = topLeft.Y + elementHeight + extraYOffset;
            }
            else
            {
                // Above placement subtracts the popup height: button top 500, popup height 150 and
                // offset -20 give 330.
                popup.VerticalOffset = topLeft.Y - popupSize.Height + extraYOffset;
            }



            // 重置并显示popup（确保动画效果）
            if (popup.IsOpen)
            {
                // An open popup is closed and reopened so it shows again at the new offsets.
                popup.IsOpen = false;
            }
            popup.IsOpen = true;
        }
        private void DuibiControl_CloseClicked(object sender, EventArgs e)
        {
            duibiPopup.IsOpen = false;
        }

        private void DuibiControl_LayoutClicked(object sender, int e)
        {
            // The layout control's integer is the slot count handed to SwitchLayout.
            SwitchLayout(e);
            duibiPopup.IsOpen = false;
        }

        private void duibiBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenPopupAtElement(duibiPopup, duibiBtn, preferredBelow: false, extraYOffset: -20);
        }

        /// <summary>
        /// 重置
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            IsReset = true;
            this.ReSet();
            // The result event fires with true after the slots and strokes are gone.
            DuibiTeachingResult?.Invoke(this, true);
        }
        /// <summary>
        /// 最小化窗口
        /// </summary>
        private void Min_Click(object sender, RoutedEventArgs e)
        {
            const int WM_SYSCOMMAND = 0x0112;
            const int SC_MINIMIZE = 0xF020;

            IntPtr handle = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
            // Sends the standard Win32 system command for minimize to the main window's handle.
            Win32Api.SendMessage(handle, WM_SYSCOMMAND, SC_MINIMIZE, 0);
        }

        /// <summary>
        /// 重置，将所有对比图均删除
        /// </summary>
        private void ReSet()
        {
            Images.Clear();
            writeBoard.Clear(false);
            selectBtn.IsChecked = true;
            writeBoard.WriteType = WriteType.Select;
        }
        /// <summary>
        /// 查找子元素（支持Grid内部查找）
        /// </summary>
        private static T FindChild<T>(DependencyObject root) where T : DependencyObject
        {
            // Depth-first search that returns the first match in visual-tree order, checking a
            // child before descending into it and before its later siblings.
            if (root == null) return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);

                // 如果子元素匹配类型直接返回
                if (child is T result) return result;

                // 否则递归查找
                var childResult = FindChild<T>(child);
                if (childResult != null) return childResult;
            }

            return null;
        }

        private ImageView GetCurrentSelectedImageView()
        {
            // Returns null when no slot is selected, when the slot is no longer in Images (for
            // example trimmed by SwitchLayout), or when no container or ImageView is found.
            if (_duibiImage == null) return null;

            // 使用数据索引查找容器
            foreach (var image in Images)
            {
                if (image == _duibiImage)
                {
                    // 找到ItemsControl
                    var itemsControl = FindChild<ItemsControl>(this);
                    if (itemsControl == null) return null;

                    // 获取容器并查找ImageView
                    var container = itemsControl.ContainerFromItem(image);
                    if (container == null) return null;

                    return FindChild<ImageView>(container);
                }
            }

            return null;
        }
        private void UpdateCurrentImageViewReference()
        {
            // Called after each change of _duibiImage so imageView matches the selected slot.
            imageView = GetCurrentSelectedImageView();
        }


        /// <summary>
        /// 选择本地对比图
        /// </summary>
        private void AddPhoto_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is DuibiImage)
            {
                _duibiImage = fe.DataContext as DuibiImage;
                UpdateCurrentImageViewReference();
                // The photo picker is parented to the main window; a canceled pick or a path that
                // no longer exists leaves the slot's image unchanged.
                string ret = Ioc.Default.GetService<IPhotoService>().OpenSelectSinglePhotoWindow(WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
                if (!string.IsNullOrEmpty(ret))
                {
                    if (File.Exists(ret))
                    {
                        _duibiImage.ImagePath = ret;
                    }
                }
            }
        }

        /// <summary>
        /// 重置对比图为空
        /// </summary>
        private void ClearPhoto_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is DuibiImage model)
                {
                    _duibiImage = model;
                    UpdateCurrentImageViewReference();
                    // Setting IsReset false and then true makes the value change even when it was
                    // already true.
                    model.IsReset = false;
                    model.IsReset = true;
                    model.ImagePath = string.Empty;
                    imageView?.ClearWriteBoard();
                    // Dropping the selection afterwards keeps later popup callbacks from targeting
                    // the cleared slot.
                    imageView = null;
                    _duibiImage = null;
                    
                }
            }
        }

        /// <summary>
        /// 相册图片路径选中
        /// </summary>
        private void PhotoAlbumControl_Selected(object sender, string e)
        {
            selectPhotoPopup.IsOpen = false;

            // The album pick applies to the slot recorded last; with none recorded the popup only
            // closes.
            if (_duibiImage != null)
            {
                _duibiImage.ImagePath = e;
            }
        }

        /// <summary>
        /// 关闭相册图片选择弹窗
        /// </summary>
        private void PhotoAlbumControl_CloseClicked(object sender, EventArgs e)
        {
            selectPhotoPopup.IsOpen = false;
        }


        /// <summary>
        /// 对比图向左转动和90度
        /// </summary>
        private void Rotate_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is DuibiImage model)
                {
                    // Each click subtracts 90 with no wrapping, so the angle runs 0, -90, -180,
                    // -270, -360.
                    model.Angle -= 90;
                    
                }
            }
        }

        /// <summary>
        /// 打开最大化对比图弹窗
        /// </summary>
        private void MaxPhoto_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is DuibiImage model)
                {
                    _duibiImage = model;
                    UpdateCurrentImageViewReference();
                    // The preview receives the surface returned by RemoveDrawingSurface together
                    // with the slot's path and angle, and hands a surface back when it closes with
                    // annotations.
                    duibiPreviewPictureControl.Load(imageView.RemoveDrawingSurface(), model.ImagePath, model.Angle);
                    maxPhotoPopup.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// 关闭最大化对比图片
        /// </summary>
        private void duibiPreviewPictureControl_CloseClicked(object sender, EventArgs e)
        {
            maxPhotoPopup.IsOpen = false;
        }

        /// <summary>
        /// 关闭最大化对比图片（同时可以绘制批注）
        /// </summary>
        private void duibiPreviewPictureControl_CloseClicked(object sender, (DrawingSurface surface, double scale, double angle) e)
        {
            maxPhotoPopup.IsOpen = false;

            // The surface returns only when both the slot and its view are still known.
            if (_duibiImage != null&&imageView!=null)
            {
                // The preview's scale is converted to the view's width: ActualWidth 400 with a
                // preview value of 800 gives 0.5.
                double scale = imageView.ActualWidth / e.scale;
                _duibiImage.Angle = e.angle;
                imageView.Angle = e.angle;
                imageView.SetScale(scale);
                imageView.AddDrawingSurface(e.surface);
            }
        }

        private void radioButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is DuibiImage model)
                {
                    // Choosing a slot's radio button records it as the current slot for later
                    // commands.
                    _duibiImage = model;
                    UpdateCurrentImageViewReference();
                }
            }
        }

        private void ImageView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var previousSize = e.PreviousSize;
            
            if (sender is ImageView imageView)
            {
                double scale = imageView.GetScale();
                // A scale of 1 needs no change; otherwise the scale is recomputed so the view
                // keeps the same proportion of its base width.
                if (scale != 1)
                {
                    // 计算新尺寸下的缩放比例
                    double scaleFactor = e.NewSize.Width / (previousSize.Width / scale);

                    // 应用新的缩放比例
                    imageView.SetScale(scaleFactor);
                }
            }

        }
        private void writeBoard_CanRedoChanged(object sender, EventArgs e)
        {
            // The redo and undo buttons are enabled only while the board reports that the step is
            // possible.
            redoBtn.IsEnabled = writeBoard.CanRedo;
        }

        private void writeBoard_CanUndoChanged(object sender, EventArgs e)
        {
            undoBtn.IsEnabled = writeBoard.CanUndo;
        }
    }
}
#pragma warning restore CS8618, CS1591
