using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.ViewModels;

namespace Braratec.Views
{
    /// <summary>
    /// 对比布局选择：二分屏 / 四宫格
    /// </summary>
    public sealed partial class DuibiControl : UserControl
    {
        public event EventHandler CloseClicked;

        /// <summary>
        /// 选中的布局，参数为对比框个数
        /// </summary>
        public event EventHandler<int> LayoutClicked;

        public DuibiControl()
        {
            this.InitializeComponent();
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }

        private void TwoSlotLayout_Click(object sender, RoutedEventArgs e)
        {
            LayoutClicked?.Invoke(this, 2);
        }

        private void FourSlotLayout_Click(object sender, RoutedEventArgs e)
        {
            LayoutClicked?.Invoke(this, 4);
        }
    }
}
