using System;
using System.IO;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Braratec.ViewModels;

namespace Braratec.Views
{
    /// <summary>
    /// 相册内的图片预览
    /// </summary>
    public sealed partial class PreviewPictureControl : UserControl
    {
        public event EventHandler CloseClicked;

        public PreviewPictureControl()
        {
            this.InitializeComponent();
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
        }

        /// <summary>
        /// 显示图片
        /// </summary>
        public void Load(string path)
        {
            img.Source = string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new BitmapImage(new Uri(path));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
