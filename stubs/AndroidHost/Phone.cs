// The host's phone (no Android counterpart): starts the app on the device stand-in, runs its UI queue
// until it is idle, and maps each command onto a person's touch on the stand-in.
namespace AndroidHost
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;
    using Android.App;
    using Android.Content;
    using Android.Gms.Maps;
    using Android.Gms.Maps.Model;
    using Android.Views;
    using Android.Widget;
    using AndroidStandIn;
    using Google.Android.Material.BottomNavigation;

    public sealed partial class Phone : IDisposable
    {
        private static int http;

        static Phone()
        {
            // The app blocks pool threads on async work in places; enough threads spare it the pool's slow growth.
            ThreadPool.GetMinThreads(out var workers, out var io);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), io);
            ActivitySource.AddActivityListener(new ActivityListener
            {
                ShouldListenTo = s => s.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> o) => ActivitySamplingResult.PropagationData,
                ActivityStarted = a => Interlocked.Increment(ref http),
                ActivityStopped = a => Interlocked.Decrement(ref http),
            });
        }

        /// <summary>Starts the app as a phone does: its Application's OnCreate, then the MainLauncher activity. <paramref name="cloud"/> rewrites Config.xml's two base URLs.</summary>
        public static Phone Start(string data = null, string google = null, string cloud = null)
        {
            Device.Boot(data);
            // With neither URL given, Google API calls go to this local address and never to
            // Google's servers.
            Device.GoogleApisUrl = google ?? cloud ?? "http://127.0.0.1:5311";
            if (cloud != null)
            {
                Device.AssetFilter = (name, stream) => name == "Config.xml" ? WithCloud(stream, cloud) : stream;
            }

            var types = Assembly.Load("BriveRa.Droid").GetTypes();
            var appType = types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var app = (Application)(appType.GetConstructor(System.Type.EmptyTypes) != null ? Activator.CreateInstance(appType)
                : Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
            Device.Post(() =>
            {
                app.OnCreate();
                Device.StartActivity(app, new Intent(app, launcher).SetAction("android.intent.action.MAIN").AddFlags(ActivityFlags.NewTask), -1, null);
            });
            var phone = new Phone();
            phone.Settle();
            return phone;
        }

        /// <summary>Runs the UI queue until nothing is due, no HTTP request or counted async work is running, for a short quiet spell (at most <paramref name="maxMillis"/>).</summary>
        public void Settle(int maxMillis = 10000)
        {
            var deadline = Environment.TickCount64 + maxMillis;
            long quiet = 0;
            while (true)
            {
                Device.RunPending();
                var now = Environment.TickCount64;
                var due = Device.MainLooper.NextDueIn();
                // A phone's main looper never stops, but Settle gives up at the deadline even with
                // work still due, so a slow app can be shown mid-change.
                if (now >= deadline)
                {
                    return;
                }

                if (Device.PendingWork > 0 || Volatile.Read(ref http) > 0 || due <= 250)
                {
                    quiet = 0;
                    Device.WaitForWork(due <= 250 ? (int)due + 1 : 20);
                }
                else if (quiet == 0 || now - quiet < 300)
                {
                    quiet = quiet == 0 ? now : quiet;
                    Device.WaitForWork(20);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>Runs one command, lets the app settle, and returns the screen (a command that names nothing there changes nothing).</summary>
        public string Do(string command)
        {
            var w = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string A(int i) => i < w.Length ? w[i] : throw new Cannot("missing argument " + i);
            int N(int i) => int.TryParse(A(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : throw new Cannot("not a number: " + w[i]);
            double D(int i) => double.TryParse(A(i), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : throw new Cannot("not a number: " + w[i]);
            T Some<T>(T thing, string what) => thing ?? throw new Cannot("no " + what);
            try
            {
                switch (w.ElementAtOrDefault(0))
                {
                    case "tap" when A(1) == "my_location": Map.ClickMyLocationButton(); break;
                    case "tap": Device.Tap(Find(A(1))); break;
                    case "type": Device.TypeText(Find(A(1)), command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) ?? string.Empty); break;
                    case "back": Device.Back(); break;
                    case "menu": Device.SelectOptionsItem(A(1) == "home" ? Android.Resource.Id.Home : Id(A(1))); break;
                    case "nav": Some(Device.Descendants(Root).OfType<BottomNavigationView>().FirstOrDefault(), "navigation bar").Select(Id(A(1))); break;
                    case "item": Some(Device.TapRow(Find(A(1)), N(2)) ? w : null, "row " + w[2] + " in " + w[1]); break;
                    case "child": Some(Find(A(1)) as ExpandableListView, "expandable list").ClickChild(N(2), N(3)); break;
                    case "dialog": Some(Device.DialogsInSight.LastOrDefault(), "dialog").Click(A(1) == "positive" ? -1 : w[1] == "negative" ? -2 : w[1] == "neutral" ? -3 : N(1)); break;
                    case "snackbar": Some(Device.SnackbarInSight, "snackbar").ClickAction(); break;
                    case "marker": Map.ClickMarker(Some(Map.Markers.ElementAtOrDefault(N(1)), "marker " + w[1])); break;
                    case "info": Map.ClickInfoWindow(Some(Map.Markers.ElementAtOrDefault(N(1)), "marker " + w[1])); break;
                    case "camera": Map.Move(CameraUpdateFactory.NewLatLngZoom(new LatLng(D(1), D(2)), (float)D(3))); break;
                    case "location": Device.SetLocation(D(1), D(2)); break;
                    case "result": Device.FinishOutside(Some(Device.PendingOutside.LastOrDefault(), "outside activity"), A(1) == "ok", w.ElementAtOrDefault(2)); break;
                    case "signin": Device.SignIn(A(1), A(2), A(3), A(4), A(5)); break;
                    case "push": Device.DeliverPush(Regex.Matches(command, "(\\S+?)=(.*?)(?=\\s+[^\\s=]+=|$)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim())); break;
                    case "link": Device.StartActivity(null, new Intent(Intent.ActionView, Android.Net.Uri.Parse(A(1))).AddFlags(ActivityFlags.NewTask), -1, null); break;
                    case "notification": Device.TapNotification(N(1)); break;
                    case "wait": Device.RunFor(N(1)); return Screen();
                    case "screen": return Screen();
                    default: return "unknown command: " + command;
                }
            }
            catch (Cannot e)
            {
                return "cannot: " + e.Message + "\n" + Screen();
            }
            catch (Exception e)
            {
                // On a phone an uncaught exception ends the app's process; here it goes to
                // Device.Crash, and the app is then settled and the screen returned as for any
                // other command.
                Device.Crash(e);
            }

            Settle();
            return Screen();
        }

        public void Dispose() => Device.Shutdown();

        /// <summary>dotnet run --project stubs/AndroidHost -- [--data DIR] [--google URL] [--cloud URL]; then one command a line on standard input.
        /// The screen goes to standard output after each command, the app's own console output to standard error.</summary>
        public static void Main(string[] args)
        {
            string Arg(string name) => Array.IndexOf(args, name) is var i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            Console.OutputEncoding = Encoding.UTF8;
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            using (var phone = Start(Arg("--data"), Arg("--google"), Arg("--cloud")))
            {
                screen.WriteLine(phone.Screen());
                for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
                {
                    if (line.Length > 0 && !line.StartsWith("#"))
                    {
                        screen.WriteLine("> " + line + "\n" + phone.Do(line));
                    }
                }
            }
        }

        /// <summary>The view an id path names (outer/inner; a number picks a list's row) in the activity in front.</summary>
        public View Find(string path)
        {
            var view = Root ?? throw new Cannot("no activity");
            foreach (var part in path.Split('/'))
            {
                var id = int.TryParse(part, out var row) ? 0 : Id(part);
                // Unlike FindViewById, which returns the first match in tree order whether or not
                // it is visible, a shown view is chosen here over a hidden one with the same id.
                view = id == 0 ? Device.Rows(view).ElementAtOrDefault(row) : Device.Descendants(view).Skip(1).Where(v => v.Id == id).OrderBy(v => v.IsShown ? 0 : 1).FirstOrDefault();
                _ = view ?? throw new Cannot("no view " + part + " in " + path);
            }

            return view;
        }

        private static View Root => Device.CurrentActivity?.Window.DecorView;

        private static GoogleMap Map => Device.Descendants(Root).OfType<MapView>().Select(m => m.Map).FirstOrDefault(m => m != null) ?? throw new Cannot("no map");

        private static int Id(string name) => Device.ResourceId("Id", name) is var id && id != 0 ? id : throw new Cannot("unknown id " + name);

        private static Stream WithCloud(Stream stream, string cloud)
        {
            var config = XDocument.Load(stream);
            config.Root.Element("PrinetorCloudBaseUrl").Value = config.Root.Element("GoogleApisBaseUrl").Value = cloud;
            var copy = new MemoryStream();
            config.Save(copy);
            copy.Position = 0;
            return copy;
        }

        private sealed class Cannot : Exception
        {
            public Cannot(string message) : base(message)
            {
            }
        }
    }
}
