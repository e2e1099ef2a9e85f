/*
 * Pairs a call's result with its error, and carries sync progress counts for event handlers.
 */
using System;
using System.Collections.Generic;
using MvvmCross;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
    public class ApiClientResponse<TData, TError>
    {
        private readonly TData _data;
        private readonly TError _error;

        public TData Data => _data;
        public TError Error => _error;

        public ApiClientResponse(TData data, TError error)
        {
            _data = data;
            _error = error;
        }

        public ApiClientResponse(TData data)
        {
            _data = data;
            _error = default;
        }

        public ApiClientResponse(TError error)
        {
            _data = default;
            _error = error;
        }

        /// <summary>
        /// Both flags compare against the type's default, so a value-type payload equal to its
        /// default reads as absent; e.g. an ApiClientResponse&lt;int, string&gt; holding data 0 has
        /// HasData false and IsOk false.
        /// </summary>
        public bool HasError =>
            !EqualityComparer<TError>.Default.Equals(Error, default);

        public bool HasData =>
            !EqualityComparer<TData>.Default.Equals(Data, default);

        /// <summary>
        /// A response that holds both data and an error is not OK.
        /// </summary>
        public bool IsOk => HasData && !HasError;
    }

    [Preserve(AllMembers = true)]
    public class ApiSyncProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Made counts the items done out of Total.
        /// </summary>
        public int Made { get; }
        public int Total { get; }

        public ApiSyncProgressEventArgs(int made, int total)
        {
            Made = made;
            Total = total;
        }
    }
}
