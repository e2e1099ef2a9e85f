/*
 * Wraps one address list entry for display and filtering. Prepare takes the entry and its offline
 * flag and works out the displayed name and character group once, and Apply then matches a filter
 * string against that name.
 */
using MvvmCross;
using MvvmCross.Commands;
using ValriVio.Core.Adapters;
using ValriVio.Core.Extensions;
using ValriVio.Core.Localization;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API.Addresses;
using System;

namespace ValriVio.Core.ViewModels.Addresses
{
    [Preserve(AllMembers = true)]
    public class AddressItemViewModel : ViewModelBase<AddressItemViewModel.InData>, IFilterable
    {
        private bool _isOfflineEnabled;

        public IAddressItemModel Model { get; private set; }
        public string DisplayedName { get; private set; }
        public char CharacterGroup { get; private set; }
        public AddressItemTable TableType => Model.TableType;

        /// <summary>
        /// The internal setter lets the list screen update this row when offline caching is toggled
        /// in the detail pane.
        /// </summary>
        public bool IsOfflineEnabled
        {
            get => _isOfflineEnabled;
            internal set => SetProperty(ref _isOfflineEnabled, value);
        }

        public AddressItemViewModel(ILocaleAdapter localeAdapter, IDeviceInfoAdapter deviceInfoAdapter)
            : base(localeAdapter, deviceInfoAdapter) { }

        public override void Prepare(InData parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            Model = parameter.Model;
            IsOfflineEnabled = parameter.IsOfflineEnabled;

            // Computed once here, so if the model's name data changes later, DisplayedName and
            // CharacterGroup keep their earlier values.
            DisplayedName = Model.GetDisplayedName();
            CharacterGroup = Model.GetCharacterGroup();
        }

        /// <summary>
        /// A null or empty filter matches every row. Otherwise the check is a case-insensitive
        /// substring test under the invariant culture, so "ann" matches "Joanna". A null
        /// DisplayedName never matches a non-empty filter.
        /// </summary>
        public bool Apply(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;

            if (DisplayedName != null && DisplayedName.Contains(filter, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        [Preserve(AllMembers = true)]
        public class InData
        {
            public IAddressItemModel Model { get; }
            public bool IsOfflineEnabled { get; }

            /// <summary>
            /// The model is required and the constructor throws on null; the offline flag is just
            /// copied.
            /// </summary>
            public InData(IAddressItemModel model, bool isOfflineEnabled)
            {
                Model = model ?? throw new ArgumentNullException(nameof(model));
                IsOfflineEnabled = isOfflineEnabled;
            }
        }
    }
}
