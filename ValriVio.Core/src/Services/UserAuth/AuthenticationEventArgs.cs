/*
 * Carries whether the user is now authenticated, as the payload of an authentication change event.
 */
using System;
using MvvmCross;

namespace ValriVio.Core.Services.UserAuth
{
    [Preserve(AllMembers = true)]
    public class AuthenticationEventArgs : EventArgs
    {
        public bool IsAuthenticated { get; }

        public AuthenticationEventArgs(bool isAuthenticated)
        {
            IsAuthenticated = isAuthenticated;
        }
    }
}
