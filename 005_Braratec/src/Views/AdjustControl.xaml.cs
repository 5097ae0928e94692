/*
 * A user control whose code only loads its XAML layout and sets no data context itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Controls;
using Braratec.ViewModels;

namespace Braratec.Views
{
    public sealed partial class AdjustControl : UserControl
    {
        public AdjustControl()
        {
            InitializeComponent();
        }
    }
}
