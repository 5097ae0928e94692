/*
 * Declares a static EnableTouch method whose body does nothing when called.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Braratec.Controls
{
    public class TouchHelper
    {
        public static void EnableTouch()
        {
            
        }
    }
}
