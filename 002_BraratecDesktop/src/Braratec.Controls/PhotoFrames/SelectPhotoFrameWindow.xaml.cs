using Braratec.Shared.Helpers;
using Braratec.Shared.Models;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows;
using System.Windows.Interop;

namespace Braratec.Controls.PhotoFrames
{
    /// <summary>
    /// SelectPhotoFrameWindow.xaml 的交互逻辑：选择播放时的相框 Resources\Images\maxborder{N}.png，
    /// 确定后保存 N 到 AppIni.PhotoFrameImageName
    /// </summary>
    public partial class SelectPhotoFrameWindow : Window
    {
        private const string BorderPrefix = "maxborder";

        public SelectPhotoFrameWindow()
        {
            InitializeComponent();
            LangHelper.InitLang(this);
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Images");
            if (Directory.Exists(dir))
            {
                borders.ItemsSource = Directory.EnumerateFiles(dir, BorderPrefix + "*.png")
                    .Where(f => BorderNumber(f) > 0)
                    .OrderBy(BorderNumber)
                    .ToList();
                var current = Ioc.Default.GetService<AppIni>().PhotoFrameImageName;
                borders.SelectedItem = borders.Items.Cast<string>().FirstOrDefault(f => BorderNumber(f) == current);
            }
        }

        public static SelectPhotoFrameWindow CreateWithOwnerWithoutShowing(nint owner)
        {
            var window = new SelectPhotoFrameWindow();
            var handle = new WindowInteropHelper(window).EnsureHandle();
            OwnerHelper.SetOwner(handle, owner);
            return window;
        }

        private static int BorderNumber(string path)
        {
            return int.TryParse(Path.GetFileNameWithoutExtension(path).Substring(BorderPrefix.Length), out int number) ? number : 0;
        }

        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            if (borders.SelectedItem is string border)
            {
                var ini = Ioc.Default.GetService<AppIni>();
                ini.PhotoFrameImageName = BorderNumber(border);
                ini.Save();
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
