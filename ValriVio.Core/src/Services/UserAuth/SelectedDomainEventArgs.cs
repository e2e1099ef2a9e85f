/*
 * Carries the newly selected domain name for a domain change event; a null domain is rejected when
 * constructed.
 */
using System;
using MvvmCross;

namespace ValriVio.Core.Services.UserAuth
{
    [Preserve(AllMembers = true)]
    public class SelectedDomainEventArgs : EventArgs
    {
        public string Domain { get; }

        public SelectedDomainEventArgs(string domain)
        {
            Domain = domain ?? throw new ArgumentNullException(nameof(domain));
        }
    }
}
