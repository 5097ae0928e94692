/*
 * Implements ITransferService around one cached QuickShare window. Show and ShowDialog create it
 * on first use, attach it to an optional native parent and apply the current language, then
 * display it modeless or modal. The Closed handler clears the cache so the next call builds a
 * fresh window. Language changes swap the language ResourceDictionary in application resources,
 * and the setters only write TransferOptions.
 */
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Win32;
using Braratec.Shared;
using Braratec.Shared.Helper;
using Braratec.Shared.Helpers;
using Braratec.Shared.Interfaces;
namespace Braratec.Transfer
{
    public class TransferService : ITransferService
    {
        public TransferService()
        {
            // Needs ILanguageService registered in Ioc.Default before construction; otherwise the
            // null-forgiving access throws NullReferenceException.
            Ioc.Default.GetService<ILanguageService>()!.LanguageChanged += OnLanguageChanged;
            Program.InitResource();
        }

        void Touch_FrameReported(object? sender, TouchFrameEventArgs e)
        {
            Console.WriteLine("---");


        }

        public void SetDirectory(string directory)
        {
            TransferOptions.TransferDirectory = directory;
        }

        private QuickShare? quickShare;
        public void Show(nint? parentId)
        {

            if (quickShare == null)
            {
                quickShare = new QuickShare();
                quickShare.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                quickShare.Tag = parentId;
                // EnsureHandle creates the native handle before the window is shown, so the owner
                // can be set on it up front.
                var hwnd = new System.Windows.Interop.WindowInteropHelper(quickShare);
                if (parentId != null)
                {
                    OwnerHelper.SetOwner(hwnd.EnsureHandle(), parentId!.Value);
                }
                quickShare.Closed += OnQuickShareClosed;
                // Applies the current language before the window is first displayed.
                OnLanguageChanged(null, EventArgs.Empty);
            }

            quickShare.Show();
            
        }

        public void ShowDialog(nint? parentId)
        {
            // Unlike Show, the modal path first calls the firewall helper for the port and mDNS
            // rules with removeOnly set.
            WindowsFirewallHelper.EnsureInboundTcpAnyLocalPortRule("BraratecPort", removeOnly: true);
            WindowsFirewallHelper.EnsureInboundMdnsRule("BraratecMdns", removeOnly: true);
            if (quickShare == null)
            {
                quickShare = new QuickShare();
                quickShare.Tag = parentId;
                var hwnd = new System.Windows.Interop.WindowInteropHelper(quickShare);
                if (parentId != null)
                {
                    OwnerHelper.SetOwner(hwnd.EnsureHandle(), parentId!.Value);
                }
                quickShare.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                quickShare.Closed += OnQuickShareClosed;
                OnLanguageChanged(null, EventArgs.Empty);
            }
            // WPF throws InvalidOperationException when ShowDialog is called on a window that is
            // already visible, such as one opened earlier by Show.
            quickShare.ShowDialog();
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            var app = Application.Current;
            var language = Ioc.Default.GetService<ILanguageService>()!.GetLanguage();
            // The currently merged dictionary is removed before SetLanguage, and whatever
            // LanguageHelper holds afterwards is added, so only one copy stays merged. With no
            // current Application only the helper's language changes.
            app?.Resources.MergedDictionaries.Remove(Helper.LanguageHelper.ResourceDictionary);
            Helper.LanguageHelper.SetLanguage(language);
            app?.Resources.MergedDictionaries.Add(Helper.LanguageHelper.ResourceDictionary);
        }

        private void OnQuickShareLoaded(object sender, RoutedEventArgs e)
        {
            if(sender is QuickShare win)
            {
                if(win.Tag is nint n)
                {
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(win);
                    OwnerHelper.SetOwner(hwnd.Handle,n);
                    
                    win.Loaded-=OnQuickShareLoaded;
                }
            }



        }

        private void OnQuickShareClosed(object? sender, EventArgs e)
        {
            // A closed WPF window cannot be shown again, so the cache is cleared only when it
            // still points at this window, forcing a new one on the next call.
            if (sender is not QuickShare win) return;
            win.Closed -= OnQuickShareClosed;
            if (ReferenceEquals(win, quickShare)) quickShare = null;
        }

        public void SetWlanInfo(string ssid, string password)
        {
            TransferOptions.WifiName = ssid;
            TransferOptions.WifiPassword = password;
        }
    }
}
