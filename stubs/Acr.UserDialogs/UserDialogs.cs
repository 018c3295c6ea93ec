// Stand-in for Acr.UserDialogs: dialogs are written to a text output, one line each
// ("[toast] …", "[alert] …", "[confirm] … (y/n)", "[actionsheet] …"), and answers are read a line
// at a time from UserDialogs.Answers (queued by a test), then UserDialogs.Input. With no answer
// (input at its end, or the console's input not interactive and no reader set) the answer is the
// cancel/negative one.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig cfg);
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;
        public string Message { get; set; }
        public Color BackgroundColor { get; set; }
        public Color MessageTextColor { get; set; }
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public static class UserDialogs
    {
        static TextReader input;
        static TextWriter output;

        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();

        /// <summary>Answers taken before any line of Input (a test queues them here).</summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>Where answers are read. Unset: the console's input, only when it is interactive.</summary>
        public static TextReader Input { get => input; set => input = value; }

        /// <summary>Where dialogs are written. Unset: the console's output.</summary>
        public static TextWriter Output { get => output ?? Console.Out; set => output = value; }

        /// <summary>The next answer, or null when there is none.</summary>
        public static string ReadAnswer()
        {
            if (Answers.TryDequeue(out var answer)) return answer;
            var reader = input ?? (Console.IsInputRedirected ? null : Console.In);
            return reader?.ReadLine();
        }
    }

    /// <summary>The dialogs as lines of text.</summary>
    public class ConsoleUserDialogs : IUserDialogs
    {
        sealed class Nothing : IDisposable { public void Dispose() { } }

        static string OneLine(string text) =>
            (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();

        static string Heading(string title, string message) =>
            string.IsNullOrWhiteSpace(title) ? OneLine(message) : OneLine(title) + ": " + OneLine(message);

        static void Write(string line)
        {
            lock (typeof(UserDialogs)) UserDialogs.Output.WriteLine(line);
        }

        public IDisposable Toast(ToastConfig cfg)
        {
            Write("[toast] " + OneLine(cfg?.Message));
            return new Nothing();
        }

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Alert(new AlertConfig { Message = message, Title = title, OkText = okText });

        public IDisposable Alert(AlertConfig config)
        {
            Write("[alert] " + Heading(config.Title, config.Message));
            return new Nothing();
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            config.OnAction?.Invoke(Ask(config));
            return new Nothing();
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            if (cancelToken?.IsCancellationRequested == true) return Task.FromCanceled<bool>(cancelToken.Value);
            return Task.FromResult(Ask(config));
        }

        static bool Ask(ConfirmConfig config)
        {
            Write($"[confirm] {Heading(config.Title, config.Message)} [{config.OkText} / {config.CancelText}] (y/n)");
            var answer = UserDialogs.ReadAnswer()?.Trim().ToLowerInvariant();
            return answer is "y" or "yes" or "o" or "oui"
                || (answer != null && answer.Length > 0 && answer == config.OkText?.Trim().ToLowerInvariant());
        }

        /// <summary>Returns the text of the chosen button, or the cancel text.</summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            if (cancelToken?.IsCancellationRequested == true) return Task.FromCanceled<string>(cancelToken.Value);
            var options = (buttons ?? Array.Empty<string>()).Concat(destructive == null ? Array.Empty<string>() : new[] { destructive }).ToList();
            var listed = string.Join(" ", options.Select((o, i) => $"{i + 1}) {OneLine(o)}"));
            Write($"[actionsheet] {OneLine(title)}: {listed} 0) {OneLine(cancel)}");
            var answer = UserDialogs.ReadAnswer()?.Trim();
            if (int.TryParse(answer, out var n) && n >= 1 && n <= options.Count) return Task.FromResult(options[n - 1]);
            var byText = options.FirstOrDefault(o => string.Equals(o?.Trim(), answer, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(byText ?? cancel);
        }
    }
}
