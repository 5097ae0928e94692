/*
 * Eraser settings panel that fills its slider from the registered CameraIni eraser width when
 * loaded. After that, it passes each slider change to the write-board service's EraserSizeChanged
 * callback. A click on the clear-all button raises ClearAllClicked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;

namespace Braratec.Views
{  
    public sealed partial class EraseControl : UserControl
    {
        public event EventHandler ClearAllClicked;
        public EraseControl()
        {
            this.InitializeComponent();
            Loaded += EraseControl_Loaded;
        }

        private void EraseControl_Loaded(object sender, RoutedEventArgs e)
        {
            slider.Value = Ioc.Default.GetService<CameraIni>().EraseWidth;
            // The handler is attached only after the stored width is assigned, so that first
            // assignment is not sent to the write-board service through this subscription.
            slider.ValueChanged += slider_ValueChanged;
        }


        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            ClearAllClicked?.Invoke(this, EventArgs.Empty);
        }

        private void slider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            // The null-conditional call drops slider changes when no EraserSizeChanged callback is
            // set; the new slider value is passed on unchanged.
            Ioc.Default.GetService<IWriteBoardService>()
                .EraserSizeChanged?.Invoke(e.NewValue);
        }
    }
}
