using Acr.UserDialogs;
using System;
using System.Threading.Tasks;

namespace TALNENOR.ConsoleHost
{
    public static class Program
    {
        public static async Task Main()
        {
            // Dialogs read their answers from the same input as the screens.
            UserDialogs.Input = Console.In;
            var presenter = new ConsolePresenter(Console.Out);
            presenter.NavigationService = HostSetup.Initialize(presenter);
            _ = HostSetup.Start();
            await presenter.Run(Console.In);
        }
    }
}
