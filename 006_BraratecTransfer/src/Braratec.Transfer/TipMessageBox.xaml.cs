/*
 * Modal yes/no dialog: Show builds the window centred on its owner, fills the title, message and
 * both button captions, and blocks in ShowDialog. It then returns the choice that the click
 * handlers stored in result.
 */
using System.Windows;

namespace Braratec.Transfer;

public partial class TipMessageBox :Window
{
    public TipMessageBox()
    {
        InitializeComponent();
    }


    public static bool? Show(Window owner,string title,string message,string ok,string cancel)
    {
        var box = new TipMessageBox
        {
            Owner = owner,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            title = { Text = title },
            message = { Text = message },
        };
        box.ok.Content = ok;
        box.cancel.Content = cancel;
        box.ShowDialog();
        // Stays null when the window closes without Ok or Cancel, for example through Button_Click
        // or the title bar.
        return box.result;
    }

    private bool? result =null;
    
    private void OkClick(object sender, RoutedEventArgs e)
    {
        result = true;
        Close();
    }

    private void CancelClick(object sender, RoutedEventArgs e)
    {
        result = false;
        Close();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
