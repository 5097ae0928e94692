using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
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
        /// 显示图片（缩放、平移复位）
        /// </summary>
        public void Load(string path)
        {
            img.IsReset = false;
            img.IsReset = true;
            img.ImageSourcePath = path;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
