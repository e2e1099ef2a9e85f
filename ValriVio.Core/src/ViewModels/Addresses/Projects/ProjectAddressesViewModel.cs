using System;
using System.Collections.Generic;
using ValriVio.Core.Adapters;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
    /// <summary>
    /// One address attached to a project, shown as a card: its role in the project as the title,
    /// then its detail rows. AddressNr lets the card open that address in the address list.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ProjectAddressesViewModel : ViewModelBase<ProjectAddressesViewModel.InData>
    {
        /// <summary>
        /// Set only by Prepare, which rejects null; every getter below reads through it, so none
        /// may be used before Prepare runs.
        /// </summary>
        protected InData Data { get; private set; }

        public long AddressNr => Data.AddressNr;

        /// <summary>
        /// The address type (ADRTYP), which names the role the address plays in the project.
        /// </summary>
        public string Title => Data.AddressType;

        public IList<ProjectAddressItemViewModel> Details => Data.Addresses;

        public ProjectAddressesViewModel(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter) : base(localeAdapter, deviceInfoAdapter)
        {
        }

        public override void Prepare(InData parameter)
        {
            Data = parameter ?? throw new ArgumentNullException(nameof(parameter));
        }

        [MvvmCross.Preserve(AllMembers = true)]
        public class InData
        {
            public long AddressNr { get; }
            public string AddressType { get; }
            public IList<ProjectAddressItemViewModel> Addresses { get; }

            /// <summary>
            /// The rows are required; the service only builds a card for an address that has at
            /// least one row.
            /// </summary>
            public InData(long addressNr, string addressType, IList<ProjectAddressItemViewModel> addresses)
            {
                AddressNr = addressNr;
                AddressType = addressType;
                Addresses = addresses ?? throw new ArgumentNullException(nameof(addresses));
            }
        }
    }
}
