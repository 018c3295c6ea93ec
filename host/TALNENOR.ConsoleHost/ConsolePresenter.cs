/*
 * Drives the MvvmCross app from a text script in place of Android views. The navigation service
 * calls Show and Close, which stamp lastChange and attach the main screen's tabs or the place
 * search and date picker helpers. Top names the view model that every command acts on. Run reads
 * each line, and Act turns it into reflection calls on Top that may return a task. Settle then
 * waits for that task and for the screens to go quiet, loading any page a screen asks for, and
 * Render prints the result. NavigationService must be set before Run or Render, since Top reads
 * its stack.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.ViewModels.Home;

namespace TALNENOR.ConsoleHost
{
    /// <summary>
    /// Shows the view model on top as text (its properties, lists and commands) and acts on it from
    /// lines read from the input: show, set Prop value, do Command [argument], back, wait [s], quit;
    /// on the main screen also tab, move (the map's centre) and pin (a tap on a car park's pin); on the
    /// place search, search [text].
    /// </summary>
    public class ConsolePresenter : IMvxViewPresenter
    {
        /// <summary>
        /// One client serves every presenter; its default handler follows redirects, which
        /// LoadWebPage relies on to learn where a page ends up.
        /// </summary>
        private static readonly HttpClient webView = new HttpClient();
        private readonly TextWriter output;
        private MvxNavigationService navigationService;
        /// <summary>
        /// Tick count of the last screen change, written from navigation callbacks and read by
        /// Settle, hence the Interlocked calls; it starts at construction, so the first Settle
        /// waits at least 300 ms.
        /// </summary>
        private long lastChange = Environment.TickCount64;
        /// <summary>
        /// The last address loaded or landed on: a screen whose Url equals it is not loaded again,
        /// and one whose Url differs counts as waiting for its page rather than busy.
        /// </summary>
        private string loadedUrl;

        public ConsolePresenter(TextWriter output)
        {
            this.output = output;
        }

        public MvxNavigationService NavigationService
        {
            set => navigationService = value;
        }

        /// <summary>
        /// The tabs of the main screen while it is open.
        /// </summary>
        public MainTabs Tabs { get; private set; }

        /// <summary>
        /// The screen on top; on the main screen, its selected tab.
        /// </summary>
        public IMvxViewModel Top
        {
            get
            {
                // Null when the stack is empty, which Render prints as no screen and Act refuses.
                var top = navigationService.Stack.LastOrDefault();
                return top is MainViewModel && Tabs != null ? Tabs.Current : top;
            }
        }

        public void Show(IMvxViewModel viewModel)
        {
            Interlocked.Exchange(ref lastChange, Environment.TickCount64);
            output.WriteLine($"-> {viewModel.GetType().Name}");
            if (viewModel is MainViewModel)
            {
                // Each showing of the main screen builds fresh tab view models, replacing any
                // earlier set.
                Tabs = new MainTabs();
                Tabs.Open();
            }
            else if (viewModel is TALNENOR.ViewModels.ViewModels.Common.Modal.MapSearchViewModel search)
                Places.Join(search);
            else if (viewModel is TALNENOR.ViewModels.ViewModels.Common.Modal.DatePickerViewModel picker)
                DatePicker.Join(picker);
        }

        public void Close(IMvxViewModel viewModel)
        {
            Interlocked.Exchange(ref lastChange, Environment.TickCount64);
            output.WriteLine($"<- {viewModel.GetType().Name}");
            if (viewModel is MainViewModel)
            {
                // Clearing Tabs lets Top fall back to the navigation stack.
                Tabs?.Close();
                Tabs = null;
            }
        }

        /// <summary>
        /// Reads and runs lines until the input ends or says quit.
        /// </summary>
        public async Task Run(TextReader input)
        {
            await Settle(null);
            Render();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without echo, so a script can
                // carry notes.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                output.WriteLine("> " + line);
                if (line == "quit")
                    return;
                try
                {
                    // Errors thrown while parsing or starting an action are caught below; a task
                    // that faults later is reported by Settle instead.
                    await Settle(Act(line));
                }
                catch (Exception e)
                {
                    // Reflection wraps what a setter or ExecuteAsync throws in
                    // TargetInvocationException, so its inner message is shown; the screen is
                    // rendered after an error too.
                    output.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e).Message);
                }
                Render();
            }
        }

        private Task Act(string line)
        {
            // At most three parts, so the last keeps its spaces: "set Query some words" gives set,
            // Query and "some words".
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var viewModel = Top ?? throw new InvalidOperationException("no screen is shown");
            switch (parts[0])
            {
                case "show":
                    // With no task, Settle waits only for the screens to go quiet.
                    return null;
                case "wait":
                    // Slept here: Settle stops waiting for an action once the screens are quiet.
                    Thread.Sleep(TimeSpan.FromSeconds(parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1));
                    return null;
                case "back":
                    return Execute(Resolve(viewModel, "CloseViewModelCommand") as ICommand, null);
                case "set":
                    // For "set Search.Text abc", Search, the part before the last dot, is resolved
                    // on the view model and Text is set on it; without a dot the view model itself
                    // is the target.
                    var target = parts[1].Contains('.') ? Resolve(viewModel, parts[1][..parts[1].LastIndexOf('.')]) : viewModel;
                    var property = target.GetType().GetProperty(parts[1][(parts[1].LastIndexOf('.') + 1)..]) ?? throw new InvalidOperationException("no property " + parts[1]);
                    // A missing value becomes the empty string, and the value may itself be a path
                    // on the view model, as Convert allows.
                    property.SetValue(target, Convert(parts.Length > 2 ? parts[2] : "", property.PropertyType, viewModel));
                    return null;
                case "tab":
                    Tabs.Select(Enum.Parse<TabPage>(parts[1], true));
                    // Changing tab goes through no Show call, so the change is stamped here to
                    // make Settle wait for the tab's loading.
                    Interlocked.Exchange(ref lastChange, Environment.TickCount64);
                    return null;
                case "move":
                    // The refresh task is returned so that Settle waits for the car parks around
                    // the new centre.
                    return Tabs.MoveMap(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture));
                case "pin":
                    Tabs.TapPin(int.Parse(parts[1]));
                    return null;
                case "search":
                    // As the map search view: the places found for the typed text fill the list.
                    (viewModel as TALNENOR.ViewModels.ViewModels.Common.Modal.MapSearchViewModel ?? throw new InvalidOperationException("search is for the place search screen"))
                        .SetItems(Places.Search(line.Substring(6).Trim()));
                    return null;
                case "do":
                    var command = Resolve(viewModel, parts[1]) as ICommand ?? throw new InvalidOperationException(parts[1] + " is not a command");
                    // The argument is all the text after the command name, converted to the
                    // command's parameter type, so "do SelectCommand Items[0]" passes the first
                    // item.
                    var argument = parts.Length > 2 ? Convert(line.Split(' ', 3)[2], CommandParameterType(command), viewModel) : null;
                    return Execute(command, argument);
                default:
                    throw new InvalidOperationException("commands: show, set <Property> <value>, do <Command> [argument], back, wait [seconds], tab <Map|Favorites|Reservation|Compte>, move <latitude> <longitude>, pin <index>, search [text], quit");
            }
        }

        private static Task Execute(ICommand command, object argument)
        {
            // A command that cannot run is refused, as a disabled button would be.
            if (!command.CanExecute(argument))
                throw new InvalidOperationException("the command cannot run now");
            // An async command's ExecuteAsync returns its task for Settle to await; other commands
            // run through Execute and give no task.
            var executeAsync = command.GetType().GetMethod("ExecuteAsync");
            if (executeAsync != null)
                return (Task)executeAsync.Invoke(command, new[] { argument });
            command.Execute(argument);
            return null;
        }

        private static Type CommandParameterType(ICommand command)
        {
            // A command implementing IMvxCommand<T> takes a T; any other gets object, so its
            // argument stays text unless it is a path.
            var generic = command.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxCommand<>));
            return generic?.GetGenericArguments()[0] ?? typeof(object);
        }

        /// <summary>
        /// A path such as Items[2].Name on the shown view model.
        /// </summary>
        private static object Resolve(object root, string path)
        {
            object current = root;
            // The regex yields names and bracketed indexes and skips the dots: "Items[2].Name"
            // gives Items, [2] and Name, read as a property, element 2 of that list, then its
            // property.
            foreach (Match part in Regex.Matches(path, @"(\w+)|\[(\d+)\]"))
            {
                // A null met midway makes the whole path null instead of throwing.
                if (current == null)
                    return null;
                current = part.Groups[1].Success
                    ? (current.GetType().GetProperty(part.Groups[1].Value) ?? throw new InvalidOperationException("no property " + part.Value)).GetValue(current)
                    : ((IEnumerable)current).Cast<object>().ElementAt(int.Parse(part.Groups[2].Value));
            }
            return current;
        }

        private static object Convert(string text, Type type, object viewModel)
        {
            // Text shaped like a path, an indexed name such as Parkings[0].Address or a
            // capitalised Name.Member, is resolved first; a missing property falls back to reading
            // the text as a literal.
            if (Regex.IsMatch(text, @"^[A-Za-z_]\w*(\[\d+\])+(\.\w+)*$|^[A-Z]\w*\.\w+"))
            {
                try { return Resolve(viewModel, text); } catch (InvalidOperationException) { }
            }
            // A nullable type is parsed as its underlying type, and "null" gives null for any
            // type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (text == "null")
                return null;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            // Parsing uses the invariant culture although the app runs in French, so "1.5" reads
            // as one and a half for a double.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Waits until the action is done and the screens have stopped changing; a screen that waits
        /// for another to close leaves its action running.
        /// </summary>
        private async Task Settle(Task action)
        {
            var started = Environment.TickCount64;
            // The wait ends after 30 s at most, even if a screen stays busy.
            while (Environment.TickCount64 - started < 30000)
            {
                await Task.Delay(100);
                var quiet = Environment.TickCount64 - Interlocked.Read(ref lastChange);
                // Busy means the top screen has IsBusy set, unless it has a Url not yet loaded:
                // that wait can only end once LoadWebPage, run after this loop, loads the page.
                var busy = Top is TALNENOR.ViewModels.ViewModels.Base.BaseViewModel baseViewModel && baseViewModel.IsBusy
                           && !(Top.GetType().GetProperty("Url")?.GetValue(Top) is string page && page.Length > 0 && page != loadedUrl); // it waits for its page
                // Either the action has finished and nothing changed for 300 ms, or nothing
                // changed for 1.5 s whatever the action; in both cases the top screen must not be
                // busy. An action awaiting a screen that stays open thus ends the wait after 1.5
                // s.
                if ((action == null || action.IsCompleted) && quiet >= 300 && !busy || quiet >= 1500 && !busy)
                    break;
            }
            // A faulted action is reported; one still running is left to go on.
            if (action?.IsFaulted == true)
                output.WriteLine("! " + action.Exception.GetBaseException().Message);
            // Loading a page runs UpdateUrlCommand, which may change screens, so Settle repeats
            // until no new page is asked for.
            if (await LoadWebPage())
                await Settle(null);
        }

        /// <summary>
        /// Loads a page that the shown screen asks for, as the Android web view does: the address it
        /// ends on after redirects goes to the screen's UpdateUrlCommand.
        /// </summary>
        private async Task<bool> LoadWebPage()
        {
            var viewModel = Top;
            var url = viewModel?.GetType().GetProperty("Url")?.GetValue(viewModel) as string;
            if (string.IsNullOrEmpty(url) || url == loadedUrl || viewModel.GetType().GetProperty("UpdateUrlCommand")?.GetValue(viewModel) is not ICommand update)
                return false;
            // Stored before the request, so a page that fails is not requested again by the next
            // Settle.
            loadedUrl = url;
            var finalUrl = url;
            try
            {
                using var response = await webView.GetAsync(url);
                // After redirects, the request message holds the last address reached.
                finalUrl = response.RequestMessage.RequestUri.ToString();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
            {
                // An unreachable host, a timeout or a relative address leaves finalUrl at the
                // requested address.
                output.WriteLine($"[web] {url} could not be loaded: {e.Message}");
            }
            output.WriteLine($"[web] loaded {finalUrl}");
            loadedUrl = finalUrl;
            // As BookingFragment: a page that moved on to another address ends the screen's wait.
            if (finalUrl != url && viewModel is TALNENOR.ViewModels.ViewModels.Base.BaseViewModel waiting)
                waiting.IsBusy = false;
            // The screen receives the final address, which is the requested one when the load
            // failed.
            update.Execute(finalUrl);
            return true;
        }

        public void Render()
        {
            var viewModel = Top;
            if (viewModel == null)
            {
                output.WriteLine("(no screen)");
                return;
            }
            var text = new StringBuilder($"== {viewModel.GetType().Name}\n");
            if (Tabs != null && viewModel == Tabs.Current)
                text.Append($"  tabs: {string.Join(" ", Enum.GetNames<TabPage>().Select(t => t == Tabs.Selected.ToString() ? "[" + t + "]" : t))}\n");
            var commands = new StringBuilder();
            // Properties are listed by name, so a script's output keeps the same order from run to
            // run.
            foreach (var property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.Name))
            {
                // Indexers need arguments to be read.
                if (property.GetIndexParameters().Length > 0 || property.Name == "CloseCompletionSource")
                    continue;
                object value;
                // A getter that throws shows as "!" and its exception type, such as
                // "!NullReferenceException", unwrapped from reflection's wrapper.
                try { value = property.GetValue(viewModel); } catch (Exception e) { value = "!" + (e.InnerException ?? e).GetType().Name; }
                if (value is ICommand command)
                    commands.Append($" {property.Name}{(command.CanExecute(null) ? "" : "(off)")}");
                else if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                    continue;
                else if (value is IEnumerable list && value is not string)
                {
                    var items = list.Cast<object>().ToList();
                    text.Append($"  {property.Name}: {items.Count} item(s)\n");
                    for (var i = 0; i < items.Count && i < 20; i++)
                        text.Append($"    [{i}] {Describe(items[i])}\n");
                }
                else
                    text.Append($"  {property.Name} = {Describe(value)}\n");
            }
            text.Append("  commands:").Append(commands).Append('\n');
            output.Write(text.ToString());
        }

        /// <summary>
        /// A value, or an object's simple properties on one line.
        /// </summary>
        private static string Describe(object value)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value is Enum || value is DateTime || value is decimal || value is TimeSpan)
                return value == null ? "null" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            // A type with its own ToString is shown by it, except view models, which are expanded
            // like other objects.
            if (value.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) && !(value is IMvxViewModel))
                return value.ToString();
            // Only string, primitive, enum, DateTime and nullable properties are taken, so nested
            // objects stay off the line.
            var fields = value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(DateTime) || Nullable.GetUnderlyingType(p.PropertyType) != null))
                .Select(p =>
                {
                    // A getter that throws drops its property.
                    try { return $"{p.Name}={System.Convert.ToString(p.GetValue(value), CultureInfo.InvariantCulture)}"; } catch { return null; }
                })
                .Where(s => s != null && !s.EndsWith("="));
            return "{" + string.Join(", ", fields) + "}";
        }
    }
}
