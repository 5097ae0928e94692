/*
 * Shows timestamped log lines bound to the window itself and keeps the list scrolled to the newest
 * entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Braratec.Transfer;

/// <summary>
/// LogWindow.xaml 的交互逻辑
/// </summary>
public partial class LogWindow : Window
{
    public ObservableCollection<string> Logs { get; } = new ObservableCollection<string>();
    public LogWindow()
    {
        InitializeComponent();
        this.DataContext = this;
    }

    public void AddLog(string log)
    {
        // Invoke runs the add on the UI thread, so any thread can call AddLog.
        Dispatcher.Invoke(() =>
        {
            Logs.Add($"[{DateTime.Now:HH:mm:ss}] {log}");
        });
    }

    private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        scrollViewer.ScrollToEnd();
    }
}
