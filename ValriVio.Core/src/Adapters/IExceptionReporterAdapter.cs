/*
 * Sends exceptions with tags to a reporter, and sets or removes the user id and full name attached
 * to reports.
 */
using MvvmCross;
using System;
using System.Collections.Generic;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IExceptionReporterAdapter
    {
        void Log(Exception e, IList<string> tags);

        void SetUserInfo(string userId, string userFullName);

        void RemoveUserInfo();

        /// <summary>
        /// This params overload lets callers pass tags inline instead of building an IList.
        /// </summary>
        void Log(Exception e, params string[] tags);
    }
}
