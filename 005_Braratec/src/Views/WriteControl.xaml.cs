/*
 * Lets the user choose a pen colour and thickness, with a preview path showing the current stroke.
 * On load it reads the stored colour and thickness from the CameraIni service and checks either
 * the matching preset button or the custom colour picker. Each colour change sets the preview
 * stroke, then passes its colour to IWriteBoardService.WriteColorChanged. Slider changes go to
 * WriteThicknessChanged. Both delegates are invoked only when something has subscribed to them.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml.Media;
using Braratec.Core.Models;
using Braratec.ViewModels;
using System;
using Windows.UI;

namespace Braratec.Views;

public sealed partial class WriteControl
{
    public WriteControl()
    {
        this.InitializeComponent();
        this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
        this.Loaded += this.WriteControl_Loaded;
    }

    private void WriteControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        var cameraIni = Ioc.Default.GetService<CameraIni>();
        this.path.Stroke = new SolidColorBrush { Color = cameraIni.WriteColor };
        // The slider handler is not attached yet, so setting the stored thickness here does not
        // raise WriteThicknessChanged.
        this.slider.Value = cameraIni.WriteThickness;

        bool isCustomColor = true;
        foreach (object child in this.colors.Children)
        {
            if (child is Microsoft.UI.Xaml.Controls.RadioButton button)
            {
                // The first preset whose background colour equals the stored colour is checked.
                // This assumes every preset's background is a SolidColorBrush.
                if (cameraIni.WriteColor.Equals(((button.Background as SolidColorBrush)!).Color))
                {
                    button.IsChecked = true;
                    isCustomColor = false;
                    break;
                }
            }
        }
        // If no preset matches, the stored colour is treated as custom and shown in the picker.
        if (isCustomColor)
        {
            this.colorPickerBtn.IsChecked = true;
            this.colorPicker.Color = cameraIni.WriteColor;
        }
        // Removing the handler before adding it keeps repeated Loaded events from attaching it
        // more than once.
        this.slider.ValueChanged -= this.slider_ValueChanged;
        this.slider.ValueChanged += this.slider_ValueChanged;
    }

    private void Color_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        this.path.Stroke = (sender as Microsoft.UI.Xaml.Controls.RadioButton)!.Background;
        var writeBoardService = Ioc.Default.GetService<Core.Interfaces.IWriteBoardService>();
        writeBoardService.WriteColorChanged?.Invoke(((this.path.Stroke as SolidColorBrush)!).Color);
    }

    private void colorPicker_ColorChanged(Microsoft.UI.Xaml.Controls.ColorPicker sender, Microsoft.UI.Xaml.Controls.ColorChangedEventArgs args)
    {
        this.path.Stroke = new SolidColorBrush { Color = args.NewColor };
        var writeBoardService = Ioc.Default.GetService<Core.Interfaces.IWriteBoardService>();
        writeBoardService.WriteColorChanged?.Invoke(((this.path.Stroke as SolidColorBrush)!).Color);
    }

    private void colorPickerBtn_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Switching back to custom reapplies whatever colour the picker last held.
        this.path.Stroke = new SolidColorBrush { Color = this.colorPicker.Color };
        var writeBoardService = Ioc.Default.GetService<Core.Interfaces.IWriteBoardService>();
        writeBoardService.WriteColorChanged?.Invoke(((this.path.Stroke as SolidColorBrush)!).Color);
    }

    private void ToggleColorPicker_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (!popup.IsOpen)
        {
            // The offset is reset only when opening the popup, not when closing it.
            popup.HorizontalOffset = 338;
        }
        this.popup.IsOpen = !this.popup.IsOpen;
    }

    private void slider_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        var writeBoardService = Ioc.Default.GetService<Core.Interfaces.IWriteBoardService>();
        writeBoardService.WriteThicknessChanged?.Invoke(e.NewValue);
    }
}
