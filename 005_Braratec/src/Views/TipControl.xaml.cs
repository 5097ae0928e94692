/*
 * A confirmation dialog. The constructor sets the title and content text, uses the Ioc
 * LanguageViewModel as its DataContext, and keeps a callback that Sure calls with true and Cancel
 * calls with false.
 */
using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.ViewModels;

namespace Braratec.Views
{
    public sealed partial class TipControl : UserControl
    {
        private Action<bool> resultAction;
        public TipControl(string title,string content, Action<bool> resultAction)
        {
            this.InitializeComponent();
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
            this.title.Text = title;
            this.content.Text = content;
            this.resultAction = resultAction;
        }

        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            // Neither button closes the control; the callback's owner decides what happens after
            // either answer.
            resultAction?.Invoke(true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke(false);
        }
    }
}
