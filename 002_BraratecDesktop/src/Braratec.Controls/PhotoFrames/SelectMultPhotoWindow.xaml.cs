using Braratec.Controls.ViewModels;
using Braratec.Shared.Helpers;
using Braratec.Shared.Interfaces;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows;
using System.Windows.Interop;

namespace Braratec.Controls.PhotoFrames
{
    /// <summary>
    /// SelectMultPhotoWindow.xaml 的交互逻辑：多选照片，确定后由调用方读取 SelectedPhotos
    /// </summary>
    public partial class SelectMultPhotoWindow : Window
    {
        public List<string> SelectedPhotos { get; private set; } = new();

        public SelectMultPhotoWindow()
        {
            InitializeComponent();
            DataContext = new SelectMultPhotoViewModel(this);
            LangHelper.InitLang(this);
        }

        public static SelectMultPhotoWindow CreateWithOwner(nint owner)
        {
            var window = new SelectMultPhotoWindow();
            var handle = new WindowInteropHelper(window).EnsureHandle();
            OwnerHelper.SetOwner(handle, owner);
            return window;
        }

        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SelectMultPhotoViewModel vm)
            {
                SelectedPhotos = vm.SelectPhotos.ToList();
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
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
