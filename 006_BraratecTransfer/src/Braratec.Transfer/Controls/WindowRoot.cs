/*
 * A Grid root that stays invisible until loaded, then multiplies its host window's fixed Width and
 * Height by WindowScale.Current's factors and shows itself; windows without a fixed size are shown
 * unscaled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Braratec.Transfer.Helper;

namespace Braratec.Transfer
{
    public class WindowRoot : Grid
    {

        public WindowRoot()
        {
            this.Loaded += OnLoaded;
            this.Opacity = 0;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            var rootWin = Window.GetWindow(this);
            if (rootWin != null)
            {
                if (double.IsNaN(rootWin.Width) || double.IsNaN(rootWin.Height))
                {
                    this.Opacity = 1; // 无固定尺寸：不缩放，仍然显示
                    return;
                }
                // E.g. a 400×300 window at ScaleX 1.5 and ScaleY 1.25 becomes 600×375; unhooking
                // afterwards keeps a later Loaded from scaling it again.
                var newWidth = rootWin.Width * WindowScale.Current.ScaleX;
                var newHeight = rootWin.Height * WindowScale.Current.ScaleY;

                rootWin.Width = newWidth;
                rootWin.Height = newHeight;
            }
            this.Opacity = 1;
            this.Loaded -= OnLoaded;
        }
    }
}
