// Stand-in for Raygun4Net (Android): the client, written from the app's calls (Initialize(apiKey).AttachCrashReporting(),
// Current, AttachPulse(activity), UserInfo, SendInBackground(exception, tags), SendPulseTimingEvent(type, name, ms)).
// Reports and timings are written to the device log (tag "Raygun" / "RaygunPulse") instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.StandIn;
using Android.Util;
using Mindscape.Raygun4Net.Messages;

namespace Mindscape.Raygun4Net
{
    public enum RaygunPulseEventType
    {
        ViewLoaded,
        NetworkCall
    }

    public class RaygunClient
    {
        const string ReportTag = "Raygun";
        const string PulseTag = "RaygunPulse";

        readonly string _apiKey;
        bool _crashReportingAttached;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        /// <summary>The client Initialize created (null before).</summary>
        public static RaygunClient Current { get; private set; }

        /// <summary>The user the reports are about; null for none.</summary>
        public RaygunIdentifierMessage UserInfo { get; set; }

        public static RaygunClient Initialize(string apiKey)
        {
            Current = new RaygunClient(apiKey);
            return Current;
        }

        /// <summary>Unhandled exceptions (the main thread's, any thread's, unobserved tasks') are reported as crashes.</summary>
        public RaygunClient AttachCrashReporting()
        {
            if (_crashReportingAttached)
            {
                return this;
            }

            _crashReportingAttached = true;
            MainLoop.Main.UnhandledException += (sender, e) => Send(e.Exception, new[] { "UnhandledException" });
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                if (e.ExceptionObject is Exception exception)
                {
                    Send(exception, new[] { "UnhandledException" });
                }
            };
            TaskScheduler.UnobservedTaskException += (sender, e) => Send(e.Exception, new[] { "UnobservedTaskException" });
            return this;
        }

        /// <summary>Starts a Pulse session for the app's main activity.</summary>
        public void AttachPulse(Activity mainActivity)
        {
            Log.WriteLine(LogPriority.Info, PulseTag, "session start: " + mainActivity?.GetType().Name);
        }

        public void SendInBackground(Exception raygunException, IList<string> tags)
        {
            var tagList = tags?.ToList() ?? new List<string>();
            Task.Run(() => Send(raygunException, tagList));
        }

        public void SendPulseTimingEvent(RaygunPulseEventType eventType, string name, long milliseconds)
        {
            Log.WriteLine(LogPriority.Info, PulseTag, eventType + " " + name + ": " + milliseconds + " ms");
        }

        void Send(Exception exception, IEnumerable<string> tags)
        {
            var user = UserInfo == null ? "anonymous" : (UserInfo.Identifier + (string.IsNullOrEmpty(UserInfo.FullName) ? string.Empty : " (" + UserInfo.FullName + ")"));
            Log.WriteLine(LogPriority.Error, ReportTag,
                "report [" + string.Join(", ", tags ?? Enumerable.Empty<string>()) + "] user " + user + System.Environment.NewLine + exception);
        }
    }
}
