// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// What the device keeps of the app's doings, for the device stand-in to show: intents started, pending
// activity results, notifications, scheduled work and log lines.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.StandIn
{
    /// <summary>An intent the app started (StartActivity, StartActivityForResult or a chooser).</summary>
    public sealed class StartedIntent
    {
        internal StartedIntent(Context context, Intent intent, int? requestCode)
        {
            Context = context;
            Intent = intent;
            RequestCode = requestCode;
            Time = DateTime.Now;
            Action = intent.Action;
            Data = intent.DataString;
            Type = intent.Type;
            Package = intent.Package;
            Flags = intent.Flags;
            Extras = intent.DescribeExtras();

            if (intent.Action == Intent.ActionChooser)
            {
                var target = intent.GetParcelableExtra(Intent.ExtraIntent) as Intent;
                if (target != null)
                {
                    Target = new StartedIntent(context, target, null);
                }

                Title = intent.GetStringExtra(Intent.ExtraTitle);
            }
        }

        public Context Context { get; }
        public Intent Intent { get; }
        public int? RequestCode { get; }
        public DateTime Time { get; }
        public string Action { get; }
        /// <summary>The data URI as a string, or null.</summary>
        public string Data { get; }
        public string Type { get; }
        public string Package { get; }
        public ActivityFlags Flags { get; }
        /// <summary>Extras written as strings (arrays joined with ", ", URIs and intents described).</summary>
        public IReadOnlyDictionary<string, string> Extras { get; }
        /// <summary>For a chooser: the intent to choose a target for.</summary>
        public StartedIntent Target { get; }
        /// <summary>For a chooser: its title.</summary>
        public string Title { get; }

        public bool IsChooser => Target != null;

        public override string ToString()
        {
            if (IsChooser)
            {
                return "chooser \"" + Title + "\" for " + Target;
            }

            var parts = new List<string> { Action ?? "(no action)" };
            if (Data != null)
            {
                parts.Add(Data);
            }

            if (Type != null)
            {
                parts.Add("type=" + Type);
            }

            if (Package != null)
            {
                parts.Add("package=" + Package);
            }

            if (Flags != 0)
            {
                parts.Add("flags=" + Flags);
            }

            foreach (var extra in Extras)
            {
                parts.Add(extra.Key + "=" + extra.Value);
            }

            if (RequestCode.HasValue)
            {
                parts.Add("requestCode=" + RequestCode.Value);
            }

            return string.Join(" ", parts);
        }
    }

    /// <summary>A StartActivityForResult waiting for Device.AnswerActivityResult.</summary>
    public sealed class PendingActivityResult
    {
        internal PendingActivityResult(Activity activity, Intent intent, int requestCode, StartedIntent started)
        {
            Activity = activity;
            Intent = intent;
            RequestCode = requestCode;
            Started = started;
        }

        public Activity Activity { get; }
        public Intent Intent { get; }
        public int RequestCode { get; }
        public StartedIntent Started { get; }

        public override string ToString() => "request " + RequestCode + ": " + Started;
    }

    /// <summary>A notification shown by NotificationManager.Notify.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int id, string tag, Notification notification)
        {
            Id = id;
            Tag = tag;
            Notification = notification;
            ChannelId = notification.ChannelId;
            Title = notification.ContentTitle;
            Text = notification.ContentText;
            AutoCancel = notification.AutoCancel;
            Time = DateTime.Now;
        }

        public int Id { get; }
        public string Tag { get; }
        public Notification Notification { get; }
        public string ChannelId { get; }
        public string Title { get; }
        public string Text { get; }
        public bool AutoCancel { get; }
        public DateTime Time { get; }

        public override string ToString() => "[" + ChannelId + "] " + Title + ": " + Text;
    }

    /// <summary>Work kept by WorkManager (EnqueueUniquePeriodicWork).</summary>
    public sealed class ScheduledWork
    {
        internal ScheduledWork(string uniqueName, AndroidX.Work.WorkRequest request)
        {
            UniqueName = uniqueName;
            Request = request;
            EnqueuedAt = DateTime.Now;
        }

        public string UniqueName { get; }
        public AndroidX.Work.WorkRequest Request { get; }
        public Guid Id => Request.Id;
        public Type WorkerType => Request.WorkerType;
        public IReadOnlyCollection<string> Tags => Request.Tags;
        /// <summary>The repeat period, or null for one-time work.</summary>
        public TimeSpan? Period => (Request as AndroidX.Work.PeriodicWorkRequest)?.RepeatInterval;
        public TimeSpan? Flex => (Request as AndroidX.Work.PeriodicWorkRequest)?.FlexInterval;
        public AndroidX.Work.NetworkType RequiredNetworkType => Request.Constraints?.RequiredNetworkType ?? AndroidX.Work.NetworkType.NotRequired;
        public AndroidX.Work.BackoffPolicy BackoffPolicy => Request.BackoffPolicy;
        public TimeSpan BackoffDelay => Request.BackoffDelay;
        public DateTime EnqueuedAt { get; }
        public int RunCount { get; internal set; }
        /// <summary>"Success", "Failure", "Retry" or a failure description from the last run, or null.</summary>
        public string LastResult { get; internal set; }

        public override string ToString()
        {
            var text = (UniqueName ?? Id.ToString()) + ": " + WorkerType?.Name;
            if (Period.HasValue)
            {
                text += " every " + Period.Value.TotalMinutes + " min (flex " + Flex?.TotalMinutes + " min)";
            }

            if (RequiredNetworkType != AndroidX.Work.NetworkType.NotRequired)
            {
                text += ", needs network " + RequiredNetworkType;
            }

            if (Tags.Count > 0)
            {
                text += ", tags " + string.Join(",", Tags);
            }

            return text;
        }
    }

    /// <summary>The outcome of one worker run by Device.RunScheduledWorkAsync.</summary>
    public sealed class WorkRunResult
    {
        internal WorkRunResult(ScheduledWork work, string outcome, AndroidX.Work.ListenableWorker.Result result, Exception exception)
        {
            Work = work;
            Outcome = outcome;
            Result = result;
            Exception = exception;
        }

        public ScheduledWork Work { get; }
        /// <summary>"Success", "Failure", "Retry", "Skipped: ..." or "Crashed: ...".</summary>
        public string Outcome { get; }
        public AndroidX.Work.ListenableWorker.Result Result { get; }
        public Exception Exception { get; }

        public override string ToString() => Work.UniqueName + ": " + Outcome;
    }

    /// <summary>One line of the device log (Android.Util.Log and the sinks that write to it).</summary>
    public sealed class LogEntry
    {
        internal LogEntry(LogPriority priority, string tag, string message)
        {
            Time = DateTime.Now;
            Priority = priority;
            Tag = tag;
            Message = message;
        }

        public DateTime Time { get; }
        public LogPriority Priority { get; }
        public string Tag { get; }
        public string Message { get; }

        public override string ToString() => Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Letter(Priority) + "/" + Tag + ": " + Message;

        static string Letter(LogPriority priority)
        {
            switch (priority)
            {
                case LogPriority.Verbose: return "V";
                case LogPriority.Debug: return "D";
                case LogPriority.Info: return "I";
                case LogPriority.Warn: return "W";
                case LogPriority.Error: return "E";
                default: return "A";
            }
        }
    }
}

namespace Android.StandIn
{
    /// <summary>Where an activity is in its lifecycle (Device.GetLifecycleState).</summary>
    public enum ActivityLifecycleState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }
}
