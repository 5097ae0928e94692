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
        /// 关闭：交回批注画板、画板坐标的宽度（本预览的宽度）和旋转角度
        /// </summary>
        public event EventHandler<(DrawingSurface surface, double scale, double angle)> CloseClicked;

        public DuibiPreviewPictureControl()
        {
            this.InitializeComponent();
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
        }

        /// <summary>
        /// 显示对比图，并接过它的批注画板
        /// </summary>
        public void Load(DrawingSurface surface, string path, double angle)
        {
            img.RemoveDrawingSurface();
            img.AddDrawingSurface(surface);
            img.IsReset = false;
            img.IsReset = true;
            img.ImageSourcePath = path;
            img.Angle = angle;
            selectBtn.IsChecked = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var angle = img.Angle;
            CloseClicked?.Invoke(this, (img.RemoveDrawingSurface(), img.ActualWidth, angle));
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            img.Rotate();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            img.Undo();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            img.Redo();
        }

        private void RadioButton_Click_1(object sender, RoutedEventArgs e)
        {
            img.SwitchWriteBoard(WriteType.Select);
        }

        private void RadioButton_Click_2(object sender, RoutedEventArgs e)
        {
            img.SwitchWriteBoard(WriteType.Write);
        }

        private void RadioButton_Click_3(object sender, RoutedEventArgs e)
        {
            img.SwitchWriteBoard(WriteType.Erase);
        }
    }
}
