/*
 * Modal settings dialog that can be owned by a native window handle. It closes either through the
 * close button or through the confirm button, which sets DialogResult to true.
 */
using BraratecCore;
using Braratec.Shared;
using Braratec.Shared.Helpers;
using BraratecCore.Helpers;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Path = System.IO.Path;

namespace Braratec.Controls.PhotoFrames
{
    /// <summary>
    /// PhotoFrameSetting.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoFrameSetting : Window
    {
        public PhotoFrameSetting()
        {
            InitializeComponent();
            LangHelper.InitLang(this);
        }

        public static PhotoFrameSetting CreateWithOwner(nint owner)
        {
            var window = new PhotoFrameSetting();

            var handle = new WindowInteropHelper(window).EnsureHandle();
            OwnerHelper.SetOwner(handle, owner);

            window.ShowDialog();
            return window;
        }

        /// <summary>
        /// Sets the owner but does not show the window, so the caller decides how and when to show
        /// it; DialogResult can only be set once it is shown with ShowDialog.
        /// </summary>
        public static PhotoFrameSetting CreateWithOwnerWithoutShowing(nint owner)
        {
            var window = new PhotoFrameSetting();

            var handle = new WindowInteropHelper(window).EnsureHandle();
            OwnerHelper.SetOwner(handle, owner);
            return window;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult =  true;
        }
    }
}
