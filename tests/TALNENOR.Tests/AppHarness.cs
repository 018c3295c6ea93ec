using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using TALNENOR.ConsoleHost;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALNENOR.Tests
{
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// The server stand-in, started once on a free loopback port; every REST client and the public
    /// address lookup are pointed at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process process;

        public ServerFixture()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "TALNENOR.sln")))
                root = Path.GetDirectoryName(root);
            var dll = Directory.GetFiles(Path.Combine(root, "stubs", "ParkingApi", "bin"), "ParkingApi.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}") { RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var client = new HttpClient();
            for (var i = 0; ; i++)
            {
                try
                {
                    client.GetStringAsync(Url + "/ip").GetAwaiter().GetResult();
                    break;
                }
                catch (HttpRequestException) when (i < 150)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
            Environment.SetEnvironmentVariable("TALNENOR_API_URL", Url);
            Environment.SetEnvironmentVariable("TALNENOR_PUBLIC_IP_URL", Url + "/ip");
        }

        public string Url { get; }

        private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

        /// <summary>
        /// What the server has written to its output so far.
        /// </summary>
        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>
        /// The requests the server has logged whose line holds that route.
        /// </summary>
        public IEnumerable<string> Requests(string route) =>
            Output.Split('\n').Where(l => l.Contains("Request starting") && l.Contains(route));

        public void Dispose()
        {
            process.Kill(true);
            process.Dispose();
        }
    }

    /// <summary>
    /// One start of the app as the console host joins it: a fresh cache folder, the IoC and the
    /// navigation, dialogs answered from a queue and written to Dialogs.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public AppSession(string cacheFolder = null)
        {
            CacheFolder = cacheFolder ?? Path.Combine(Path.GetTempPath(), "talnenor-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TALNENOR_CACHE_DIR", CacheFolder);
            UserDialogs.Output = Dialogs;
            UserDialogs.Answers.Clear();
            Presenter = new ConsolePresenter(TextWriter.Null);
            Navigation = HostSetup.Initialize(Presenter);
            Presenter.NavigationService = Navigation;
        }

        public ConsolePresenter Presenter { get; }

        /// <summary>
        /// The main screen's tabs, while it is open.
        /// </summary>
        public MainTabs Tabs => Presenter.Tabs;

        public string CacheFolder { get; }

        public StringWriter Dialogs { get; } = new StringWriter();

        public MvxNavigationService Navigation { get; }

        /// <summary>
        /// The screen on top; on the main screen, its selected tab.
        /// </summary>
        public IMvxViewModel Top => Presenter.Top;

        public static string NewEmail() => $"user{Guid.NewGuid():N}@example.com";

        public Task Start() => HostSetup.Start();

        public void Answer(params string[] answers)
        {
            foreach (var answer in answers)
                UserDialogs.Answers.Enqueue(answer);
        }

        /// <summary>
        /// Waits until a view model of that type is on top, or anywhere open when onTop is false
        /// (and meets the condition).
        /// </summary>
        public async Task<T> WaitFor<T>(Func<T, bool> condition = null, bool onTop = true, int milliseconds = 15000) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                var found = onTop ? Top as T : Navigation.Stack.OfType<T>().LastOrDefault();
                if (found != null && (condition == null || condition(found)))
                    return found;
                await Task.Delay(50);
            }
            throw new TimeoutException($"{typeof(T).Name} not on top; on top: {Top?.GetType().Name}; dialogs: {Dialogs}");
        }

        /// <summary>
        /// A first start that creates an account, up to the main screen's map tab.
        /// </summary>
        public async Task<MapViewModel> SignUp(string email = null, string password = "Motdepasse1!")
        {
            Email = email ?? NewEmail();
            await Start();
            await (await WaitFor<OnboardingViewModel>()).GoToWelcomeScreenCommand.ExecuteAsync();
            await (await WaitFor<WelcomeScreenViewModel>()).GoToCreateAccountCommand.ExecuteAsync();
            var createAccount = await WaitFor<CreateAccountViewModel>();
            createAccount.NameText.TextFieldValue = "Martin";
            createAccount.FirstnameText.TextFieldValue = "Claire";
            createAccount.EmailText.TextFieldValue = Email;
            createAccount.PasswordText.TextFieldValue = password;
            createAccount.UpdateCGUCommand.Execute(null);
            await createAccount.CreateAccountCommand.ExecuteAsync();
            await WaitFor<MainViewModel>(onTop: false);
            return await WaitFor<MapViewModel>();
        }

        public string Email { get; private set; }

        public void Dispose()
        {
            foreach (var viewModel in Navigation.Stack.Reverse())
                Navigation.Close(viewModel);
            UserDialogs.Output = null;
        }
    }
}
