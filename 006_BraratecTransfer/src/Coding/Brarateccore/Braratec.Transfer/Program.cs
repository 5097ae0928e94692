using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading;
namespace Braratec.Transfer
{
    public class Program
    {
        public static void InitResource()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var thread = new Thread(() =>
            {
                var app = new App();
                app.Init();
                app.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
