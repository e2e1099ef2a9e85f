/*
 * Read-only backend configuration: environment, language as text and as an int, and app name.
 */
using MvvmCross;
using System;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public interface ISeldenorBackendConfigurationProvider
    {
        string Environment { get; }

        string Language { get; }

        string AppName { get; }

        int LanguageInt { get; }
    }
}
