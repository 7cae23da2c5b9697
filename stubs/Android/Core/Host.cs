// Stand-in host control (core part): what the device program and the tests use to drive the app as
// the Android system and the user would: start it, read the screen, tap, type, pick, use the menu,
// go back, open notifications, answer activities of other apps, and wait until work settles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    internal static partial class Host
    {
        static readonly object printGate = new object();

        // The application (set when it is constructed).
        internal static Application App { get; set; }

        // The activity stack, bottom first (touched on the UI thread only).
        internal static readonly List<Activity> Stack = new List<Activity>();

        // Shown dialogs, last on top (touched on the UI thread only).
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();

        // Every line the stand-in printed (toasts, snackbars, dialogs, intents to other apps, clipboard).
        internal static readonly List<string> Messages = new List<string>();

        // Exceptions that escaped work on the UI thread (on a phone: a crash).
        internal static readonly List<Exception> Errors = new List<Exception>();

        // Extra "still working" checks that Wait() honours.
        internal static readonly List<Func<bool>> Busy = new List<Func<bool>>();

        // Answers an intent no app class handles (camera, gallery, browser, mail, share): a result to hand
        // back at once, or null to leave a StartActivityForResult waiting for AnswerExternal/Back.
        internal static Func<Intent, (Result Result, Intent Data)?> ExternalActivity;

        // Files reachable by content: URIs (see ContentUri); the URI's number is the index + 1. Kept in
        // the app's home (the app stores such URIs in its database) so they hold across runs.
        static List<string> content;

        // The AutoCompleteTextView whose drop-down is showing.
        internal static AutoCompleteTextView Dropdown;

        // The view with the focus.
        internal static View Focus;

        static (Activity Caller, int RequestCode, Intent Intent)? pendingExternal;
        static int workers;

        internal static Activity CurrentActivity => Stack.LastOrDefault();

        // The intent of another app that the top activity waits on (StartActivityForResult), if any.
        internal static Intent PendingExternal => pendingExternal?.Intent;

        internal static void Print(string line)
        {
            lock (printGate)
            {
                Messages.Add(line);
                Console.WriteLine(line);
            }
        }

        internal static void Unhandled(Exception e)
        {
            lock (printGate)
                Errors.Add(e);
            Print("unhandled exception: " + e);
            try { Android.Runtime.AndroidEnvironment.Raise(e); } catch (Exception inner) { Console.WriteLine("UnhandledExceptionRaiser failed: " + inner); }
        }

        // Runs work off the UI thread, counted by Wait() until it ends.
        internal static void Worker(Action work)
        {
            Interlocked.Increment(ref workers);
            System.Threading.Tasks.Task.Run(() =>
            {
                try { work(); }
                catch (Exception e) { Unhandled(e); }
                finally { Interlocked.Decrement(ref workers); }
            });
        }

        internal static IEnumerable<string> Describe(Dictionary<string, object> values) =>
            values.Select(p => p.Key + "=" + (p.Value is byte[] bytes ? $"byte[{bytes.Length}]" : p.Value?.ToString()));

        // A folder under the app's home (SpecialFolder.Personal), made if needed.
        internal static string StoragePath(params string[] parts)
        {
            var path = Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify) }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        static string ContentFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".standin-content");

        // The files behind content: URIs, in number order (number = index + 1).
        internal static List<string> ContentPaths()
        {
            lock (printGate)
            {
                content ??= File.Exists(ContentFile) ? File.ReadAllLines(ContentFile).ToList() : new List<string>();
                return content.ToList();
            }
        }

        // A content: URI for a file (as the media store or a FileProvider gives).
        internal static Android.Net.Uri ContentUri(string path)
        {
            path = Path.GetFullPath(path);
            var index = ContentPaths().IndexOf(path);
            if (index < 0)
                lock (printGate)
                {
                    content.Add(path);
                    index = content.Count - 1;
                    Directory.CreateDirectory(Path.GetDirectoryName(ContentFile));
                    File.AppendAllLines(ContentFile, new[] { path });
                }
            return Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/image%3A" + (index + 1));
        }

        // The file behind a file: or content: URI.
        internal static string PathOf(Android.Net.Uri uri)
        {
            var text = uri.ToString();
            if (text.StartsWith("file://"))
                return Uri.UnescapeDataString(text["file://".Length..]);
            if (text.StartsWith("content://"))
            {
                var digits = new string(text.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
                var paths = ContentPaths();
                if (int.TryParse(digits, out var n) && n >= 1 && n <= paths.Count)
                    return paths[n - 1];
                throw new FileNotFoundException("No content behind " + text);
            }
            if (text.StartsWith("/"))
                return text;
            throw new FileNotFoundException("No file behind " + text);
        }

        static Java.Lang.Object locationManager;

        // The services part's Android.Locations.LocationManager (looked up by name: it is written separately).
        internal static Java.Lang.Object LocationManager()
        {
            var type = typeof(Host).Assembly.GetType("Android.Locations.LocationManager");
            return locationManager ??= type == null ? null : (Java.Lang.Object)Activator.CreateInstance(type, true);
        }

        // ---- activities ----

        // Runs the app's OnCreate, then starts the launcher activity (the process-lifecycle resume follows its resume).
        internal static void Start(Application app, Type launcherActivity)
        {
            App = app;
            Ui.Run(app.OnCreate);
            StartActivity(app, new Intent(app, launcherActivity).AddFlags(ActivityFlags.NewTask), -1);
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            Ui.Post(() => Launch(caller, intent, requestCode));
        }

        static void Launch(Activity caller, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                External(caller, intent.Target, requestCode);
                return;
            }
            var top = CurrentActivity;
            // As on Android, ClearTask acts only together with NewTask.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask | ActivityFlags.NewTask))
            {
                foreach (var old in Enumerable.Reverse(Stack.ToList()))
                    Remove(old, false);
                top = null;
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.LastOrDefault(a => a.GetType() == intent.Component) is Activity existing)
            {
                foreach (var above in Enumerable.Reverse(Stack.Skip(Stack.IndexOf(existing) + 1).ToList()))
                    Remove(above, false);
                if (intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    existing.PerformNewIntent(intent);
                    return;
                }
                Remove(existing, false);
                top = CurrentActivity;
            }
            else if (intent.Flags.HasFlag(ActivityFlags.SingleTop) && top?.GetType() == intent.Component)
            {
                top.PerformNewIntent(intent);
                return;
            }
            top?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? caller : null;
            activity.RequestCode = requestCode;
            Stack.Add(activity);
            activity.PerformCreate();
            activity.PerformResume();
            top?.PerformStop();
            AndroidX.Lifecycle.ProcessLifecycleOwner.Resumed();
        }

        static void External(Activity caller, Intent intent, int requestCode)
        {
            Print("intent: " + intent);
            var answer = ExternalActivity?.Invoke(intent);
            if (requestCode < 0 || caller == null)
                return;
            caller.PerformPause();
            if (answer == null)
            {
                pendingExternal = (caller, requestCode, intent);
                return;
            }
            caller.PerformActivityResult(requestCode, answer.Value.Result, answer.Value.Data);
            caller.PerformResume();
        }

        // Hands the result of the other app's activity (camera, gallery) to the activity waiting on it.
        internal static void AnswerExternal(Result result, Intent data)
        {
            Ui.Run(() =>
            {
                if (pendingExternal is not var (caller, requestCode, _))
                    throw new Refused("No activity waits on another app");
                pendingExternal = null;
                caller.PerformActivityResult(requestCode, result, data);
                caller.PerformResume();
            });
        }

        internal static void Finish(Activity activity) => Ui.Post(() => Remove(activity, true));

        // Pops an activity; when it was on top, the one below gets its result and comes back.
        static void Remove(Activity activity, bool resumeBelow)
        {
            var index = Stack.IndexOf(activity);
            if (index < 0)
                return;
            var wasTop = index == Stack.Count - 1;
            if (wasTop)
                activity.PerformPause();
            Stack.RemoveAt(index);
            Dialogs.RemoveAll(d => d.Owner == activity);
            if (Dropdown?.Context == activity)
                Dropdown = null;
            var below = CurrentActivity;
            if (wasTop && resumeBelow && below != null)
            {
                if (activity.Caller != null && Stack.Contains(activity.Caller))
                    activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                below.PerformStart();
                below.PerformResume();
            }
            activity.PerformStop();
            activity.PerformDestroy();
            if (Stack.Count == 0)
                Print("(no activity left: the app is closed)");
        }

        // ---- the screen ----

        static View Root()
        {
            var dialog = TopDialog();
            if (dialog != null)
                return dialog.ContentView;
            return CurrentActivity?.Window.DecorView;
        }

        static Dialog TopDialog() => Dialogs.LastOrDefault(d => d.Owner == null || d.Owner == CurrentActivity);

        // The current activity (or the dialog on top of it) as an indented tree: id, type, text, state, rows.
        internal static string Screen() => Ui.Get(() =>
        {
            var text = new StringBuilder();
            var activity = CurrentActivity;
            if (activity == null)
                return "(no activity)\n";
            text.Append("activity ").Append(activity.GetType().Name);
            var bar = (activity as AndroidX.AppCompat.App.AppCompatActivity)?.ActionBarTitle;
            if (!string.IsNullOrEmpty(bar))
                text.Append(" \"").Append(bar).Append('"');
            text.AppendLine();
            var menu = activity.Menu?.Describe();
            if (!string.IsNullOrEmpty(menu))
                text.Append("menu: ").AppendLine(menu);
            if (pendingExternal != null)
                text.Append("waiting on another app: ").AppendLine(pendingExternal.Value.Intent.ToString());
            var dialog = TopDialog();
            if (dialog != null)
            {
                dialog.Render(text);
                return text.ToString();
            }
            foreach (var (view, _) in activity.ContentRoot.ShownChildren)
                view.Render(text, 1);
            if (Dropdown != null && Dropdown.Context == activity && Dropdown.DropdownShown)
                Dropdown.RenderDropdown(text);
            return text.ToString();
        });

        // Finds a view on screen by its id name ("@+id/NAME"), within list row ROW when given.
        static View Find(string idName, int? row)
        {
            var root = Root() ?? throw new Refused("Nothing is on screen");
            var matches = root.Walk(null).Where(p => p.View.IdName == idName).ToList();
            if (matches.Count == 0)
                throw new Refused($"No view '{idName}' is on screen");
            if (row == null)
                return matches[0].View;
            var list = matches.FirstOrDefault(m => m.View is AndroidX.RecyclerView.Widget.RecyclerView || m.View is AndroidX.ViewPager.Widget.ViewPager
                || m.View is Google.Android.Material.Tabs.TabLayout || m.View is AutoCompleteTextView);
            if (list.View != null)
                return list.View;
            return matches.FirstOrDefault(m => m.Row == row).View ?? throw new Refused($"No view '{idName}' in row {row}");
        }

        // Taps a view (or row ROW of a list, page ROW of a pager, item ROW of a drop-down); "positive",
        // "negative" and "neutral" are the buttons of the dialog on top.
        internal static void Tap(string idName, int? row = null) => Ui.Run(() =>
        {
            var dialog = TopDialog();
            if (dialog != null && dialog.HasButton(idName))
            {
                dialog.ClickButton(idName);
                return;
            }
            var view = Find(idName, row);
            switch (view)
            {
                case AndroidX.RecyclerView.Widget.RecyclerView list when row != null:
                    var rows = list.Rows;
                    if (row < 0 || row >= rows.Count)
                        throw new Refused($"'{idName}' has {rows.Count} rows");
                    Click(rows[row.Value]);
                    break;
                case AndroidX.ViewPager.Widget.ViewPager pager when row != null:
                    pager.CurrentItem = row.Value;
                    break;
                case Google.Android.Material.Tabs.TabLayout tabs when row != null && tabs.Pager != null:
                    tabs.Pager.CurrentItem = row.Value;
                    break;
                case AutoCompleteTextView dropdown when row != null:
                    dropdown.Choose(row.Value);
                    break;
                default:
                    Click(view);
                    break;
            }
        });

        static void Click(View view)
        {
            if (!view.Enabled)
            {
                Print($"({view.IdName ?? view.GetType().Name} is disabled)");
                return;
            }
            if (!view.PerformTouch() && !view.PerformClick())
                Print($"({view.IdName ?? view.GetType().Name} does nothing on a tap)");
        }

        // Types into a text field (replacing its text); DONE then sends the keyboard's Done action.
        internal static void Type(string idName, string text, bool done = false) => Ui.Run(() =>
        {
            if (Find(idName, null) is not TextView field)
                throw new Refused($"'{idName}' takes no text");
            if (!field.Enabled)
            {
                Print($"({idName} is disabled)");
                return;
            }
            Focus = field;
            field.Type(text);
            if (done)
                field.RaiseEditorAction(Android.Views.InputMethods.ImeAction.Done);
        });

        // Picks item N of the dialog on top, or of the showing drop-down.
        internal static void Pick(int n) => Ui.Run(() =>
        {
            var dialog = TopDialog();
            if (dialog != null)
                dialog.Pick(n);
            else if (Dropdown != null && Dropdown.DropdownShown)
                Dropdown.Choose(n);
            else
                throw new Refused("No dialog or drop-down is showing");
        });

        // Selects an options-menu item of the current activity by id name ("home" is the up button).
        internal static void Menu(string idName) => Ui.Run(() =>
        {
            var activity = CurrentActivity ?? throw new Refused("No activity");
            activity.SelectMenuItem(idName);
        });

        // The back button: leaves another app, cancels a dialog, or goes back in the activity.
        internal static void Back() => Ui.Run(() =>
        {
            if (pendingExternal is var (caller, requestCode, _))
            {
                pendingExternal = null;
                caller.PerformActivityResult(requestCode, Result.Canceled, null);
                caller.PerformResume();
                return;
            }
            var dialog = TopDialog();
            if (dialog != null)
            {
                dialog.Cancel();
                return;
            }
            CurrentActivity?.OnBackPressed();
        });

        // ---- notifications ----

        internal static string Notifications() => Ui.Get(() => NotificationManager.Instance.Describe());

        // Opens notification N (as listed by Notifications()): fires its PendingIntent.
        internal static void Open(int n) => Ui.Run(() => NotificationManager.Instance.Open(n));

        // ---- settling ----

        // How long a new timer (a Task.Delay, e.g. the app's debounces) counts as pending work.
        internal static TimeSpan TimerGrace = TimeSpan.FromSeconds(2.5);

        static int timerBaseline;

        // Waits until the UI thread, posted work, workers, background services and new timers settle
        // (false on timeout).
        internal static bool Wait(TimeSpan? timeout = null)
        {
            if (Ui.IsUiThread)
                throw new InvalidOperationException("Wait() can't run on the UI thread");
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(60));
            var quiet = 0;
            var timers = -1;
            var timersSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                var now = DateTime.UtcNow;
                var active = (int)Timer.ActiveCount;
                if (active != timers)
                {
                    timers = active;
                    timersSince = now;
                }
                if (active < timerBaseline)
                    timerBaseline = active;
                bool busy;
                lock (Busy)
                    busy = !Ui.Idle || Volatile.Read(ref workers) > 0 || ServicesBusy || Busy.Any(b => b())
                        || (active > timerBaseline && now - timersSince < TimerGrace);
                quiet = busy || Ui.SinceLastWork < TimeSpan.FromMilliseconds(50) ? 0 : quiet + 1;
                if (quiet >= 5)
                {
                    timerBaseline = active;
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }
    }
}
