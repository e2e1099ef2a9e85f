/*
 * An IZohoAssistAdapter whose IsSupported is false and whose other members all throw
 * PlatformNotSupportedException, so callers must check IsSupported first.
 */
using MvvmCross;
using System;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters.Zoho
{
    [Preserve(AllMembers = true)]
    public class DummyZohoAssistAdapter : IZohoAssistAdapter
    {
        public DummyZohoAssistAdapter()
        {
        }

        public bool IsSupported => false;

        public bool IsSessionAlive => throw new PlatformNotSupportedException();

        public Task EndSessionAsync() => throw new PlatformNotSupportedException();

        /// <summary>
        /// The throw happens when the method is called, before any Task exists, so callers see it
        /// synchronously.
        /// </summary>
        public Task StartSessionAsync(ZohoAssistSesisonRequest model) => throw new PlatformNotSupportedException();
    }
}
