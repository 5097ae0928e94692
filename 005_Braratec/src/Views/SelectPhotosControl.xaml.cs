using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.Models;
using Braratec.ViewModels;

namespace Braratec.Views
{
    /// <summary>
    /// 从相机胶卷中勾选多张图片（相框）
    /// </summary>
    public sealed partial class SelectPhotosControl : UserControl
    {
        public event EventHandler<List<string>> Selected;
        public event EventHandler CloseClicked;

        public SelectPhotosControl()
        {
            this.InitializeComponent();
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
            Loaded += (s, e) => photos.ItemsSource = new DirectoryInfo(FolderHelper.PhotoAlbumFolder()).GetFiles()
                .Where(f => f.Extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                            f.Extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                            f.Extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f.CreationTime)
                .Select(f => new SelectPhotoModel { Photo = f.FullName })
                .ToList();
        }

        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            var models = (List<SelectPhotoModel>)photos.ItemsSource;
            Selected?.Invoke(this, models.Where(m => m.IsChecked).Select(m => m.Photo).ToList());
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
