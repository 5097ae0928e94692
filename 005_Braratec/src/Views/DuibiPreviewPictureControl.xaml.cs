using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.Core.Models;
using Braratec.ViewModels;

namespace Braratec.Views
{
    /// <summary>
    /// 对比图全屏预览（可批注）
    /// </summary>
    public sealed partial class DuibiPreviewPictureControl : UserControl
    {
        /// <summary>
        /// 关闭：交回批注画板、画板坐标的宽度和旋转角度
        /// </summary>
        public event EventHandler<(DrawingSurface surface, double scale, double angle)> CloseClicked;

        /// <summary>
        /// 画板坐标的宽度（对比框宽度 / 对比框缩放）
        /// </summary>
        private double surfaceWidth;

        public DuibiPreviewPictureControl()
        {
            this.InitializeComponent();
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
            // 首次打开时 ImageView 加载会清空它当时的画板：等它加载完再接过对比框的画板
            img.Loaded += (_, _) =>
            {
                if (pending is { } p)
                {
                    pending = null;
                    Load(p.surface, p.path, p.angle);
                }
            };
        }

        private (DrawingSurface surface, string path, double angle)? pending;

        /// <summary>
        /// 显示对比图，并接过它的批注画板
        /// </summary>
        public void Load(DrawingSurface surface, string path, double angle)
        {
            if (!img.IsLoaded)
            {
                pending = (surface, path, angle);
                return;
            }
            // 上次全屏后记下的坐标宽度；未全屏过的画板按它在对比框里的宽度
            surfaceWidth = surface.Tag as double? ?? surface.ActualWidth;
            img.RemoveDrawingSurface();
            img.AddDrawingSurface(surface);
            img.IsReset = false;
            img.IsReset = true;
            img.ImageSourcePath = path;
            img.Angle = angle;
            writeBtn.IsChecked = true;
            img.SwitchWriteBoard(WriteType.Write);
            ApplyScale();
        }

        /// <summary>
        /// 按本预览的宽度放大画板，批注与图片对齐
        /// </summary>
        private void ApplyScale()
        {
            img.SetScale(surfaceWidth > 0 && img.ActualWidth > 0 ? img.ActualWidth / surfaceWidth : 1);
        }

        private void img_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyScale();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            var angle = img.Angle;
            var width = img.ActualWidth / img.GetScale();
            var surface = img.RemoveDrawingSurface();
            surface.Tag = width;
            CloseClicked?.Invoke(this, (surface, width, angle));
        }

        private void Rotate_Click(object sender, RoutedEventArgs e)
        {
            img.Rotate();
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            img.Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            img.Redo();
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
    }
}
