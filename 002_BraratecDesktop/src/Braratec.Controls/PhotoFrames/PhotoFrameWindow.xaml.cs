using Braratec.Controls.ViewModels;
using Braratec.Shared.Helpers;
using Braratec.Shared.Interfaces;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows;
using System.Windows.Interop;

namespace Braratec.Controls.PhotoFrames
{
    /// <summary>
    /// PhotoFrameWindow.xaml 的交互逻辑：电子相框照片管理（最多50张），播放与播放设置
    /// </summary>
    public partial class PhotoFrameWindow : Window
    {
        public PhotoFrameWindow()
        {
            InitializeComponent();
            DataContext = new PhotoFrameViewModel(this);
            LangHelper.InitLang(this);
        }

        public static PhotoFrameWindow CreateWithOwner(nint owner)
        {
            var window = new PhotoFrameWindow();
            var handle = new WindowInteropHelper(window).EnsureHandle();
            OwnerHelper.SetOwner(handle, owner);

            window.ShowDialog();
            return window;
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            PhotoFrameSetting.CreateWithOwner(new WindowInteropHelper(this).Handle);
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            Ioc.Default.GetService<IPhotoService>().OpenPlayPhotosWindow(new WindowInteropHelper(this).Handle);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            Ioc.Default.GetService<ITaskCancelService>().CancelTask();
            base.OnClosed(e);
        }
    }
}
