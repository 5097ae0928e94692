/*
 * Shows update details by wrapping the given UpdateInfo in a new UpdateViewModel used as
 * DataContext, and reports Cancel through the callback passed in.
 */
using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.Core.Models;
using Braratec.ViewModels;

namespace Braratec.Views
{
    public sealed partial class UpdateControl : UserControl
    {
        /// <summary>
        /// This may be null, in which case Cancel does nothing. The control never hides itself.
        /// </summary>
        private Action<bool> resultAction;
        public event EventHandler ShowUpdateControl;
        public UpdateControl(UpdateInfo updateInfo, Action<bool> resultAction)
        {
            this.InitializeComponent();
            this.DataContext = new UpdateViewModel(updateInfo);
            this.resultAction = resultAction;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke(true);
        }
    }
}
