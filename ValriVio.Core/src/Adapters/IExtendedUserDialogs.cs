/*
 * Extends the Acr.UserDialogs IUserDialogs interface with confirm dialogs driven by
 * ExtendedConfirmConfig. The async form yields a string, and the sync form returns an IDisposable
 * handle.
 */
using Acr.UserDialogs;
using ValriVio.Core.Models.Dialogs;
using MvvmCross;
using System;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IExtendedUserDialogs : IUserDialogs
    {
        IDisposable Confirm(ExtendedConfirmConfig config);

        Task<string> ConfirmAsync(ExtendedConfirmConfig config, System.Threading.CancellationToken? cancelToken = default);
    }
}
