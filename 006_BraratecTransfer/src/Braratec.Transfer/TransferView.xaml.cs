/*
 * Hosts a dialog that sets up a local file transfer and shows a QR code a phone can scan to join
 * it. On load it opens firewall rules, tries to start a hotspot or falls back to the current
 * network, starts the web API, configures the transfer service and encodes a guide URL. That URL
 * carries the hotspot credentials, the page address and the WebSocket address. The view model
 * created at the end handles device listing, sending and cancelling, reached from the click
 * handlers through DataContext. Closing asks the view model to close its connection, then stops
 * the web API and host. The three converters below turn a file path into an EXIF-oriented image or
 * into a visibility.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Shared.Helper;
using Braratec.Shared.Helpers;
using Braratec.Shared.Interfaces;
using Braratec.Transfer.Helper;
using BraratecCore.Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braratec.Transfer
{
    /// <summary>
    /// TransferView.xaml 的交互逻辑
    /// </summary>
    public partial class TransferView
    {
        public TransferView()
        {
            InitializeComponent();
            // Setup waits for Loaded, so named elements such as loading and qrcodeImg exist before
            // it touches them.
            Loaded += TransferView_Loaded;
        }

        /// <summary>
        /// Any exception from setup reaches the outer catch, which sets DialogResult to false and
        /// so ends the ShowDialog call made in CreateWithOwner. The finally block hides the spinner
        /// on every path. If the web API fails to open or no IPv4 address is found, no view model
        /// or QR code is set and the window stays open without them.
        /// </summary>
        private async void TransferView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                loading.Visibility = Visibility.Visible;
                // Stays true unless the hotspot opens; while true, the guide URL's name and
                // password are left blank.
                bool notWlan = true;

                // Awaiting the delay returns control to the dispatcher, so the now-visible loading
                // overlay is drawn before the setup below runs.
                await Task.Delay(1000);

                // 确保 Web 服务允许监听（防火墙）
                string webApiExePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileTransferWebApi", "FileTransferWebApi.exe");

                try
                {
                    // The old rule is removed by name first; any error, for example when no such
                    // rule exists, is ignored so setup continues.
                    WindowsFirewallHelper.DeleteInboundRule("FileTransferWebApi");
                }
                catch (Exception)
                {

                }

                // A program-based rule is used when the executable is present; otherwise port 5041
                // is opened, the same port the redirect URL points to.
                if (File.Exists(webApiExePath))
                {
                    WindowsFirewallHelper.EnsureInboundRuleForProgram("BraratecWebService", webApiExePath, enabled: true);
                }
                else
                {
                    WindowsFirewallHelper.EnsureInboundTcpPortRule("BraratecWebService", 5041, enabled: true);
                }

                // Port 5042 matches the port in wsUrl below.
                WindowsFirewallHelper.EnsureInboundTcpPortRule("BraratecWebSocket", 5042, enabled: true);

                var networkService = Ioc.Default.GetService<INetworkService>();

                string netName = string.Empty;
                string netPass = string.Empty;

                // The SSID is fixed and an empty password is passed, so the password is read back
                // from the service after a successful open.
                string wifiName = "WindowsShare_5043";
                // 不给密码：热点服务每次生成随机密码，经二维码交给手机
                if (await networkService.TryOpenNetworkHotspotAsync(wifiName, string.Empty))
                {
                    netName = wifiName;
                    netPass = networkService.HotspotPassWord;

                    notWlan = false;
                }
                else
                {
                    try
                    {
                        // 优先读取当前 Wi-Fi SSID
                        string ssid = string.Empty;
                        string password = string.Empty;

                        try
                        {
                            // A throwing read is ignored; if ssid is still blank afterwards, the
                            // interface fallback below runs.
                            WifiInfo.GetCurrentWifiSsidAndPassword(out ssid, out password);
                        }
                        catch (Exception)
                        {
                        }

                        // Only adapters that are Up and are neither loopback nor tunnel are
                        // considered, and sorting descending on the bool puts wireless ones first.
                        // The adapter's Name is taken, not an SSID; with only Ethernet up that
                        // adapter's name is used, and with none up the result is empty.
                        if (string.IsNullOrWhiteSpace(ssid))
                        {
                            // 回退：优先使用已处于 Up 的任意 Wi‑Fi 接口
                            ssid = NetworkInterface.GetAllNetworkInterfaces()
                                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                                .OrderByDescending(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                                .Select(n => n.Name)
                                .FirstOrDefault() ?? string.Empty;
                        }

                        // On this path netPass stays empty and notWlan stays true.
                        netName = ssid;
                    }
                    catch (Exception)
                    {
                    }
                }

                // Everything below needs both a running web API and a LAN IPv4 address; if either
                // is missing, none of it runs.
                if (Tools.TryOpenWebApi())
                {
                    var lanIp = Tools.GetLocalIPv4();
                    if (lanIp != null)
                    {
                        var transfer = Ioc.Default.GetService<ITransferService>();

                        // The transfer service is given its folder and network details before the
                        // view model that uses it is created.
                        transfer.SetDirectory(FolderHelper.PhotoFastFileTransfer());
                        transfer.SetWlanInfo(netName, netPass);

                        string redirect = $"http://{lanIp}:5041/index.html";

                        string guideUrl = $"https://hotspot-guide.example/hostpotGuide";
                        string wsUrl = $"ws://{lanIp}:5042/";

                        var language = Ioc.Default.GetService<ILanguageService>().GetLanguage().ToString();
                        string locale = ToLocale(language);

                        // Values are interpolated as they stand. The name and password come from
                        // TransferOptions, not netName and netPass, and both are blank when
                        // notWlan is true.
                        guideUrl = $"{guideUrl}?name={(notWlan ? string.Empty : TransferOptions.WifiName)}&password={(notWlan ? string.Empty : TransferOptions.WifiPassword)}&redirect={redirect}&wsUrl={wsUrl}&locale={locale}";

                        // Until this assignment, the handlers below that check DataContext do
                        // nothing.
                        DataContext = new TransferViewModel(this);
                        qrcodeImg.Source = QrcodeHelper.GenerateQrcodeContent(guideUrl);
                    }
                }
            }
            catch (Exception)
            {
                DialogResult = false;
                return;
            }
            finally
            {
                loading.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Matching ignores case, so "JA" gives "ja-JP"; null or any unlisted code gives "en-US".
        /// </summary>
        private static string ToLocale(string language)
        {
            switch (language?.ToLowerInvariant())
            {
                case "zh": return "zh-CN";
                case "en": return "en-US";
                case "ru": return "ru-RU";
                case "es": return "es-ES";
                case "hi": return "hi-IN";
                case "ar": return "ar-SA";
                case "bn": return "bn-BD"; // 近似即可
                case "fr": return "fr-FR";
                case "id": return "id-ID";
                case "ja": return "ja-JP";
                case "ko": return "ko-KR";
                case "th": return "th-TH";
                case "vi": return "vi-VN";
                case "ms": return "ms-MY";
                default: return "en-US"; // 兜底
            }
        }


        /// <summary>
        /// Language resources are merged before showing. EnsureHandle creates the native window so
        /// the owner can be set before ShowDialog. The call blocks until the dialog closes and
        /// returns the closed view, so the caller can read DialogResult.
        /// </summary>
        public static TransferView CreateWithOwner(nint owner)
        {
            TransferView view = new TransferView();
            TransferView.InitLang(view);
            var helper = new System.Windows.Interop.WindowInteropHelper(view);
            OwnerHelper.SetOwner(helper.EnsureHandle(), owner);

            view.ShowDialog();

            return view;
        }

        /// <summary>
        /// The resource file name is the language value's string form. Each call adds another
        /// merged dictionary, and later ones win on duplicate keys.
        /// </summary>
        public static void InitLang(Window window)
        {
            var languageService = Ioc.Default.GetService<ILanguageService>();
            var lang = languageService.GetLanguage().ToString();

            var languageUri = new Uri("pack://application:,,,/Braratec.Transfer;component/Resources/Languages/" + lang + ".xaml");
            var dictionary = new ResourceDictionary { Source = languageUri };
            window.Resources.MergedDictionaries.Add(dictionary);
        }

        /// <summary>
        /// Only once a view model exists is the connection closed, with a false result setting
        /// Cancel. When setup failed, closing proceeds directly.
        /// </summary>
        protected override async void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is TransferViewModel vm)
            {
                bool ok = await vm.CloseConnection();
                if (!ok)
                {
                    e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Runs after every close, whether or not setup succeeded, stopping both the web API and
        /// the host.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Tools.TryCloseWebApi();
            HostManager.Current.Stop();
            base.OnClosed(e);
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog, which passes through OnClosing first.
            DialogResult = true;
        }

        private void Refresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing before the view model is created.
            if (DataContext is TransferViewModel vm)
                vm.RefreshDevicesCommand();
        }

        private void Album_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is not TransferViewModel vm) return;

            // Does nothing before the view model is created.
            vm.PickAndSend();
        }

        /// <summary>
        /// Set on a left press and cleared on any mouse up, so DragMove runs only while a press
        /// that started on the window is still held.
        /// </summary>
        bool isDragging;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                isDragging = true;
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && isDragging)
            {
                DragMove();
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            isDragging = false;
            base.OnMouseUp(e);
        }

        private void ListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops the window from shifting when touch panning
            // reaches the end of the list.
            e.Handled = true;
        }

        private void DeviceItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the window so that the move handler compares it in
            // the same coordinates.
            _deviceItemDownPos = e.GetPosition(this);
            _deviceItemIsDragging = false;
        }

        private void DeviceItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // With no recorded press, for example after the button went up, movement is ignored.
            if (_deviceItemDownPos is null) return;
            if (e.LeftButton != MouseButtonState.Pressed) return;

            var p = e.GetPosition(this);
            // A move of DeviceItemDragThreshold (6) or more units on either axis counts as a drag.
            // For example, a press at (10,10) and a move to (10,16) counts; a move to (14,14) does
            // not.
            if (Math.Abs(p.X - _deviceItemDownPos.Value.X) >= DeviceItemDragThreshold ||
                Math.Abs(p.Y - _deviceItemDownPos.Value.Y) >= DeviceItemDragThreshold)
            {
                _deviceItemIsDragging = true;
            }
        }

        private void DeviceItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A drag swallows the release, so it does not reach the item as a click.
            if (_deviceItemIsDragging)
            {
                e.Handled = true;
            }

            // Resetting both fields makes the next press start a fresh measurement.
            _deviceItemDownPos = null;
            _deviceItemIsDragging = false;

        }

        private void ListSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Scrolls to the end whenever the list's size changes, but only when the ListBox's
            // direct parent is a ScrollViewer.
            if (sender is ListBox listBox)
            {
                // 查找 ListBox 的父 ScrollViewer
                if (listBox.Parent is ScrollViewer scrollViewer)
                {
                    scrollViewer.ScrollToEnd();
                }
            }
        }

        /// <summary>
        /// The item is the clicked element's DataContext; if that is not a QuickShareTransferItem,
        /// null is passed on.
        /// </summary>
        private void CancelSend(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as TransferViewModel)?.CancelSend((sender as FrameworkElement).DataContext as QuickShareTransferItem);
        }

        /// <summary>
        /// Drag-versus-click state for device items, written on press, updated on move and cleared
        /// on release.
        /// </summary>
        private bool _deviceItemIsDragging;
        private Point? _deviceItemDownPos;
        const double DeviceItemDragThreshold = 6;
    }

    /// <summary>
    /// Turns a file path into a frozen bitmap, wrapped in a rotation or flip when the file carries
    /// an EXIF orientation.
    /// </summary>
    public class String2ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null, empty or nonexistent path falls through to return null.
            if (value is string path && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                // parameter 支持传入一个数字(DecodePixelWidth)，也可以传入空或非数字（为 0：不缩小）
                int.TryParse(parameter?.ToString(), out int decodeWidth);
                {
                    try
                    {
                        // 尝试读取 EXIF Orientation
                        var orientation = TryReadExifOrientation(path);

                        var bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.UriSource = new Uri(path, UriKind.Absolute);
                        // 指定缓存到内存，避免打开文件锁定
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                        if (decodeWidth > 0)
                            bmp.DecodePixelWidth = decodeWidth;
                        bmp.EndInit();
                        // Freezing makes the bitmap read-only, so it can be used from threads
                        // other than the one that created it.
                        bmp.Freeze();

                        // 根据 orientation 返回包裹了旋转的 TransformedBitmap（WPF 旋转/镜像）
                        if (orientation.HasValue && OrientationToTransform(orientation.Value) is Transform transform)
                        {
                            var tb = new TransformedBitmap(bmp, transform);
                            tb.Freeze();
                            return tb;
                        }

                        return bmp;
                    }
                    catch
                    {
                        // 任何异常直接返回null，避免抛出UI异常
                        return null;
                    }
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        // 尝试读取 EXIF Orientation（如果有）
        private static int? TryReadExifOrientation(string path)
        {
            try
            {
                using var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                if (decoder.Frames.Count == 0) return null;
                if (decoder.Frames[0].Metadata is not BitmapMetadata meta) return null;
                // JPEG/TIFF EXIF orientation query
                // "/app1/ifd/{ushort=274}" 常用于 JPEG
                if (meta.ContainsQuery("/app1/ifd/{ushort=274}"))
                {
                    var val = meta.GetQuery("/app1/ifd/{ushort=274}");
                    // Convert.ToInt32 unboxes the ushort the tag is stored as.
                    if (val != null) return System.Convert.ToInt32(val);
                }
                // 若没有可读取的 orientation 返回 null（视为 normal）
                return null;
            }
            catch
            {
                return null;
            }
        }

        // 把 EXIF orientation 值（1..8）转换成可旋转/镜像的 WPF Transform
        private static Transform OrientationToTransform(int orientation)
        {
            // For 5 and 7 the group applies the flip first and the rotation second, because
            // TransformGroup applies its children in order.
            switch (orientation)
            {
                case 2: // 水平翻转
                    return new ScaleTransform(-1, 1, 0.5, 0.5);
                case 3: // 旋转180
                    return new RotateTransform(180);
                case 4: // 垂直翻转
                    return new ScaleTransform(1, -1, 0.5, 0.5);
                case 5: // 转置 (水平翻转 + 旋转270)
                    return new TransformGroup
                    {
                        Children = new TransformCollection
                {
                    new ScaleTransform(-1, 1, 0.5, 0.5),
                    new RotateTransform(270)
                }
                    };
                case 6: // 顺时针90
                    return new RotateTransform(90);
                case 7: // 反转 (水平翻转 + 旋转90)
                    return new TransformGroup
                    {
                        Children = new TransformCollection
                {
                    new ScaleTransform(-1, 1, 0.5, 0.5),
                    new RotateTransform(90)
                }
                    };
                case 8: // 逆时针90
                    return new RotateTransform(270);
                case 1:
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Returns Visible only for a non-empty path to an existing file, otherwise Collapsed.
    /// </summary>
    public class String2Visibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string path && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The inverse of String2Visibility: Collapsed for an existing file, Visible otherwise.
    /// </summary>
    public class RevertString2Visibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string path && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
