/*
 * Describes one main-menu entry whose menu type is fixed at construction. The icon string and the
 * localized title are recomputed from that type on every read, and the owning menu sets the
 * selection flag.
 */
using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using MvvmCross;
using MvvmCross.ViewModels;
using AppOSType = ValriVio.Core.Models.Device.OSType;

namespace ValriVio.Core.ViewModels.Main
{
    [Preserve(AllMembers = true)]
    public class MainMenuItemViewModel : ViewModelBase
    {
        private readonly AppMenuType _type;

        private bool _isSelected;

        public AppMenuType Type => _type;

        public string Icon
        {
            get
            {
                // Menu types without a case here get an empty icon instead of failing.
                switch (_type)
                {
                    case AppMenuType.Settings:
                        return "\uF013";
                    case AppMenuType.Addresses:
                        return "\uF2BB";
                    case AppMenuType.Projects:
                        return "\uF552";
                    default:
                        return string.Empty;
                }
            }
        }

        public string Title
        {
            get
            {
                // The title is looked up in Resources on every read, so it reflects the resource
                // value at the moment of binding; unmatched types give an empty title.
                switch (_type)
                {
                    case AppMenuType.Settings:
                        return Resources["MainPageMenuSettings"];
                    case AppMenuType.Addresses:
                        return Resources["MainPageMenuAddresses"];
                    case AppMenuType.Projects:
                        return Resources["MainPageMenuProjects"];
                    default:
                        return string.Empty;
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);

                // On iOS, Icon and Title notifications are raised on every set, even when
                // SetProperty found the value unchanged, so bound views re-read them. Other
                // platforms only see the IsSelected change.
                if (OSType == AppOSType.iOS)
                {
                    RaisePropertiesChanged(nameof(Icon), nameof(Title));
                }
            }
        }

        public MainMenuItemViewModel(
            ILocaleAdapter localizeAdapter,
            IDeviceInfoAdapter deviceInfoAdapter,
            AppMenuType type)
            : base(localizeAdapter, deviceInfoAdapter)
        {
            _type = type;
        }
    }
}
