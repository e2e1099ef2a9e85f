/*
 * Sends crash reports, handled exceptions and timing events to Raygun, and writes each one to the
 * app's logger as well. Init creates the shared client and attaches crash reporting. Every
 * instance method goes through RaygunClient.Current, so Init has to run before any of them. User
 * info set here stays on the client until RemoveUserInfo clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Microsoft.Extensions.Logging;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Messages;
using ValriVio.Core.Adapters;
using ValriVio.Raygun;
using MvvmCross;

namespace ValriVio.Raygun
{
    [Preserve(AllMembers = true)]
    public sealed class RaygunAdapter : INetworkStatsAdapter, IViewStatsAdapter, IExceptionReporterAdapter
    {
        public const string ApiKey = "YOUR_RAYGUN_API_KEY";

        public static void Init(Context applicationContext)
        {
            // A second call finds the existing client and returns, so crash reporting is attached
            // only once.
            if (RaygunClient.Current != null)
            {
                return;
            }

            RaygunClient.Initialize(ApiKey).AttachCrashReporting();
        }

        private readonly ILogger<RaygunAdapter> _logger;

        public RaygunAdapter(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<RaygunAdapter>();
        }

        #region IExceptionReporterAdapter

        public void SetUserInfo(string userId, string userFullName)
        {
            RaygunClient.Current.UserInfo = new RaygunIdentifierMessage(userId)
            {
                IsAnonymous = false,
                FullName = userFullName
            };

            _logger.LogDebug("Set user info; userId = {0}; userFullName = {1}", userId, userFullName);
        }

        public void RemoveUserInfo()
        {
            RaygunClient.Current.UserInfo = null;

            _logger.LogDebug("RemoveUserInfo");
        }

        /// <summary>
        /// Copies the tags into a new list before adding the nonfatal tag, so the caller's array is
        /// left unchanged.
        /// </summary>
        public void Log(Exception e, params string[] tags)
        {
            var tagList = tags.ToList();
            tagList.Add("nonfatal");
            RaygunClient.Current.SendInBackground(e, tagList);

            _logger.LogError("Log: {0}", e.Message);
        }

        public void Log(Exception e, IList<string> tags)
        {
            // Unlike the array overload, this appends nonfatal to the caller's own list, so the
            // caller sees the extra tag afterwards.
            tags.Add("nonfatal");
            RaygunClient.Current.SendInBackground(e, tags);

            _logger.LogError("Log: {0}", e.Message);
        }

        #endregion

        #region INetworkStatsAdapter

        public void LogNetworkCall(string name, long milliseconds)
        {
            // The duration goes to Raygun Pulse as a network-call event keyed by name.
            RaygunClient.Current.SendPulseTimingEvent(RaygunPulseEventType.NetworkCall, name, milliseconds);

            _logger.LogError("LogNetworkCall: {0}: {1} ms", name, milliseconds);
        }

        #endregion

        #region IViewStatsAdapter

        public void LogViewLoaded(string name, long milliseconds)
        {
            RaygunClient.Current.SendPulseTimingEvent(RaygunPulseEventType.ViewLoaded, name, milliseconds);

            _logger.LogError("LogViewLoaded: {0}: {1} ms", name, milliseconds);
        }

        #endregion
    }
}
