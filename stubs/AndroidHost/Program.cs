// Stand-in for the phone (the device stand-in): a console program that plays the Android device for the app.
// It does the host's part and no more: sets the device's storage to the data folder, starts the main
// thread, creates 001's MainApplication and the launcher activity in Android's order, shows the screen as
// numbered text and takes typed lines as the user's touches and the device's events (see HOST_SPEC in the
// README's "Start" section).
//   dotnet run --project stubs/AndroidHost -- --data <device data folder> [--width-dp 360]
// The vendor's host names reach this machine through ANDROID_HOSTS (read by the Android stand-in).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.StandIn;

namespace AndroidHost
{
    public static class Program
    {
        static readonly object sOutLock = new object();
        static volatile bool sBusy;
        static volatile bool sDirty;
        static string sLastScreen;
        static long sPrintSeq;
        static StreamWriter sLog;

        internal static Screen LastScreen { get; private set; }

        public static int Main(string[] args)
        {
            string data = null;
            int widthDp = 360;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else if (args[i] == "--width-dp" && i + 1 < args.Length && int.TryParse(args[i + 1], out var w))
                {
                    widthDp = w;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine("usage: AndroidHost --data <device data folder> [--width-dp 360]");
                    return 2;
                }
            }

            if (data == null)
            {
                Console.Error.WriteLine("usage: AndroidHost --data <device data folder> [--width-dp 360]");
                return 2;
            }

            Console.OutputEncoding = new UTF8Encoding(false);
            Console.InputEncoding = new UTF8Encoding(false);
            PrepareDevice(Path.GetFullPath(data), widthDp);

            var loop = MainLoop.Start();
            loop.UnhandledException += (s, e) => Crash(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                // A crash off the main thread ends the app's process, as on Android.
                Crash(e.ExceptionObject as Exception);
                sLog?.Flush();
            };
            WatchForChanges();
            LogPopups();

            try
            {
                // The classes the manifest names (the [Application] / launcher [Activity] classes when it names none).
                var applicationType = ManifestType("application") ?? Device.FindApplicationType() ?? throw new InvalidOperationException("No application class in the app.");
                var activityType = ManifestType("launcher") ?? Device.FindLauncherActivityType() ?? throw new InvalidOperationException("No launcher activity in the app.");
                Device.CreateApplication(applicationType);
                Device.LaunchActivity(activityType);
            }
            catch (Exception e)
            {
                Crash(e);
            }

            Settle(TimeSpan.FromSeconds(30));
            PrintScreen();

            var commands = new Commands();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                sBusy = true;
                try
                {
                    Out("> " + line);
                    bool quit = false;
                    bool printScreen;
                    try
                    {
                        printScreen = commands.Run(line, ref quit);
                    }
                    catch (Exception e)
                    {
                        var inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        Out("!error " + inner.Message);
                        Device.WriteLog(Android.Util.LogPriority.Warn, "AndroidHost", "command \"" + line + "\" failed: " + inner);
                        printScreen = true;
                    }

                    if (quit)
                    {
                        break;
                    }

                    if (printScreen)
                    {
                        Settle(TimeSpan.FromSeconds(30));
                        PrintScreen();
                    }
                }
                finally
                {
                    sBusy = false;
                }
            }

            sLog?.Flush();
            return 0;
        }

        /// <summary>The device's storage is the data folder: HOME, the app's files as its documents folder, no desktop XDG folders.</summary>
        static void PrepareDevice(string data, int widthDp)
        {
            Directory.CreateDirectory(data);
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                var name = (string)variable.Key;
                if (name.StartsWith("XDG_", StringComparison.Ordinal))
                {
                    Environment.SetEnvironmentVariable(name, null);
                }
            }

            Environment.SetEnvironmentVariable("HOME", data);
            // On a phone the documents folder (SpecialFolder.MyDocuments) is the app's files folder (Context.FilesDir).
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(data, "files"));
            Directory.CreateDirectory(Path.Combine(data, "files"));

            Device.ScreenWidthDp = widthDp;
            Device.ScreenHeightDp = widthDp < 600 ? 640 : (int)(widthDp * 1.6);

            sLog = new StreamWriter(Path.Combine(data, "logcat.txt"), true, new UTF8Encoding(false)) { AutoFlush = true };
            Device.LogWritten += (s, entry) =>
            {
                lock (sLog)
                {
                    sLog.WriteLine(entry.ToString());
                }
            };
        }

        /// <summary>The application class, or the launcher activity, named in the app's AndroidManifest.xml (by .NET or [Register] name).</summary>
        static Type ManifestType(string which)
        {
            var path = Device.ManifestPath;
            if (path == null || !File.Exists(path))
            {
                return null;
            }

            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(path).Root;
            var application = root?.Element("application");
            var element = which == "application" ? application : application?.Elements("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(x => (string)x.Attribute(android + "name") == "android.intent.action.MAIN")
                && f.Elements("category").Any(x => (string)x.Attribute(android + "name") == "android.intent.category.LAUNCHER")));
            var name = (string)element?.Attribute(android + "name");
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (name.StartsWith(".", StringComparison.Ordinal))
            {
                name = (string)root.Attribute("package") + name;
            }

            Device.FindApplicationType(); // loads the app's assemblies
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                })
                .FirstOrDefault(t => t.FullName == name || ((Android.Runtime.RegisterAttribute)Attribute.GetCustomAttribute(t, typeof(Android.Runtime.RegisterAttribute), false))?.Name?.Replace('/', '.') == name);
        }

        internal static void Out(string text)
        {
            lock (sOutLock)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }

        static void Crash(Exception e)
        {
            if (e == null)
            {
                return;
            }

            var inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            Device.WriteLog(Android.Util.LogPriority.Error, "AndroidRuntime", "FATAL EXCEPTION\n" + inner);
            Out("!crash " + inner.GetType().FullName + ": " + inner.Message);
            sDirty = true;
        }

        // Timers alive when the app last settled (long-lived ones of libraries); more than these means a pending delay.
        static long sTimerBaseline = System.Threading.Timer.ActiveCount;

        /// <summary>
        /// Waits until the app has settled: the main loop has no work queued or running (repeating timer
        /// ticks aside), no HTTP request is in flight, no thread-pool work is queued and no new timer (an
        /// awaited Task.Delay) is pending, all for a steady 150 ms. A timer that stays for 1.5 s of quiet is
        /// taken as long-lived. False when it did not settle in time.
        /// </summary>
        internal static bool Settle(TimeSpan timeout)
        {
            var loop = MainLoop.Main;
            var start = DateTime.UtcNow;
            var end = start + timeout;
            var stableSince = DateTime.UtcNow;
            long work = loop.WorkCount;
            long completed = ThreadPool.CompletedWorkItemCount;
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(25);
                var now = DateTime.UtcNow;
                long newWork = loop.WorkCount;
                long newCompleted = ThreadPool.CompletedWorkItemCount;
                // Background work counts for the first seconds; past that, thread-pool activity alone
                // (timers of libraries) no longer holds the screen back.
                bool poolBusy = ThreadPool.PendingWorkItemCount > 0 || (newCompleted != completed && now - start < TimeSpan.FromSeconds(3));
                bool busy = !loop.IsIdle || newWork != work || Device.HttpRequestsInFlight > 0 || poolBusy;
                work = newWork;
                completed = newCompleted;
                if (busy)
                {
                    stableSince = now;
                    continue;
                }

                var quiet = now - stableSince;
                long timers = System.Threading.Timer.ActiveCount;
                if (quiet >= TimeSpan.FromMilliseconds(150) && (timers <= Interlocked.Read(ref sTimerBaseline) || quiet >= TimeSpan.FromMilliseconds(1500)))
                {
                    Interlocked.Exchange(ref sTimerBaseline, timers);
                    return true;
                }
            }

            return false;
        }

        internal static Screen BuildScreen() => MainLoop.Main.Invoke(() => Screen.Build(Device.CurrentActivity));

        internal static void PrintScreen()
        {
            var screen = BuildScreen();
            LastScreen = screen;
            sLastScreen = screen.Text;
            sDirty = false;
            Interlocked.Increment(ref sPrintSeq);
            Out(screen.Text);
        }

        /// <summary>
        /// The screen is printed by itself when the app changes it between inputs (a dialog, a page, an
        /// intent, a notification), once it has settled.
        /// </summary>
        static void WatchForChanges()
        {
            EventHandler changed = (s, e) => sDirty = true;
            Device.DialogsChanged += changed;
            Device.NotificationsChanged += changed;
            Device.ActivitiesChanged += changed;
            Device.IntentStarted += (s, e) => sDirty = true;
            var thread = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(300);
                    if (!sDirty || sBusy || LastScreen == null)
                    {
                        continue;
                    }

                    if (!Settle(TimeSpan.FromSeconds(5)) || sBusy)
                    {
                        continue;
                    }

                    sDirty = false;
                    long seq = Interlocked.Read(ref sPrintSeq);
                    var screen = BuildScreen();
                    lock (sOutLock)
                    {
                        // A command printed in the meantime: its screen is the newer one.
                        if (sBusy || seq != Interlocked.Read(ref sPrintSeq) || screen.Text == sLastScreen)
                        {
                            continue;
                        }

                        LastScreen = screen;
                        sLastScreen = screen.Text;
                        Interlocked.Increment(ref sPrintSeq);
                        Console.Out.WriteLine(screen.Text);
                        Console.Out.Flush();
                    }
                }
            })
            { IsBackground = true, Name = "screen-watch" };
            thread.Start();
        }

        internal static void MarkDirty() => sDirty = true;

        /// <summary>
        /// A popup may come and go within one typed line (the sync popup closes itself when done): the device
        /// log keeps each popup as it was shown when it closed.
        /// </summary>
        static void LogPopups()
        {
            Xamarin.Forms.Application watched = null;
            Device.ActivitiesChanged += (s, e) => MainLoop.Main.Post(() =>
            {
                var app = Xamarin.Forms.Application.Current;
                if (app == null || app == watched)
                {
                    return;
                }

                watched = app;
                Action<Xamarin.Forms.Page> shown = page => Device.WriteLog(Android.Util.LogPriority.Info, "Popup", "shown: " + page.GetType().Name);
                foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
                {
                    shown(popup);
                }

                app.PageAppearing += (s2, page) =>
                {
                    if (page is Rg.Plugins.Popup.Pages.PopupPage)
                    {
                        shown(page);
                    }
                };
                app.PageDisappearing += (s2, page) =>
                {
                    if (page is Rg.Plugins.Popup.Pages.PopupPage)
                    {
                        Device.WriteLog(Android.Util.LogPriority.Info, "Popup", "closed: " + Screen.DescribePage(page));
                    }
                };
            });
        }
    }
}
