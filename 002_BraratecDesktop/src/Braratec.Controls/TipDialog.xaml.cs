/*
 * Confirmation window that shows a given title and message, localized after InitializeComponent.
 */
using System.Windows;

namespace Braratec.Controls
{

    public partial class TipDialog 
    {
        public TipDialog(string title,string content)
        {
            InitializeComponent();
            this.title.Text = title;
            this.content.Text = content;
            LangHelper.InitLang(this);
        }
        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            // True closes the window; Cancel_Click closes without setting DialogResult, so
            // ShowDialog returns false.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
