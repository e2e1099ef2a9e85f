/*
 * Keeps the signed-in user's data and app state as key/value preferences through
 * Xamarin.Essentials IPreferences. Each property reads or writes through Settings, which picks the
 * persistent or the in-memory store from UsePermanentSettings at every access. UserId and
 * SeldenorDomain go to a separately named shared container. Several properties add "." plus the
 * current SeldenorDomain to their key, so their values are kept apart per domain.
 * SaveUserInformation fills the user fields after login, UpdateDomain switches the domain, Flush
 * resets the fields, and the constructor runs MigrateIfRequired.
 */
using System;
using System.Globalization;
using System.Linq;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.Storage;
using MvvmCross;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public class SettingsAdapter : ISettingsAdapter
    {
        /// <summary>
        /// Keys combine the namespace name, a version segment and a member name, e.g.
        /// "ValriVio.v1.Login". Changing any part leaves values saved under the old key
        /// unreachable.
        /// </summary>
        private const string LoginKey = nameof(ValriVio) + ".v1." + nameof(Login);
        // ReSharper disable once InconsistentNaming
        private static readonly string LoginDefault = string.Empty;

        private const string PasswordKey = nameof(ValriVio) + ".v1." + nameof(Password);
        // ReSharper disable once InconsistentNaming
        private static readonly string PasswordDefault = string.Empty;

        private const string UserFullNameKey = nameof(ValriVio) + ".v1." + nameof(UserFullName);
        // ReSharper disable once InconsistentNaming
        private static readonly string UserFullNameDefault = string.Empty;

        private const string UserIdKey = nameof(ValriVio) + ".v1." + nameof(UserId);
        // ReSharper disable once InconsistentNaming
        private static readonly string UserIdDefault = string.Empty;

        private const string SeldenorDataUsernameKey = nameof(ValriVio) + ".v1." + nameof(SeldenorDataUsername);
        // ReSharper disable once InconsistentNaming
        private static readonly string SeldenorDataUsernameDefault = string.Empty;

        private const string SeldenorDomainKey = nameof(ValriVio) + ".v1." + nameof(SeldenorDomain);
        // ReSharper disable once InconsistentNaming
        private static readonly string SeldenorDomainDefault = string.Empty;

        private const string SeldenorWebserviceURLKey = nameof(ValriVio) + ".v1." + nameof(SeldenorWebserviceURL);
        // ReSharper disable once InconsistentNaming
        private static readonly string SeldenorWebserviceURLDefault = string.Empty;

        private const string SeldenorAdrNrKey = nameof(ValriVio) + ".v1." + nameof(SeldenorAdrNr);
        // ReSharper disable once InconsistentNaming
        private static readonly string SeldenorAdrNrDefault = string.Empty;

        private const string UsergroupMasterKey = nameof(ValriVio) + ".v1." + nameof(UsergroupMaster);
        // ReSharper disable once InconsistentNaming
        private static readonly string UsergroupMasterDefault = string.Empty;

        private const string UsergroupsKey = nameof(ValriVio) + ".v1." + nameof(Usergroups);
        // ReSharper disable once InconsistentNaming
        private static readonly string UsergroupsDefault = string.Empty;

        private const string DomainsKey = nameof(ValriVio) + ".v1." + nameof(Domains);
        // ReSharper disable once InconsistentNaming
        private static readonly string DomainsDefault = string.Empty;

        private const string IsContactsAllowedKey = nameof(ValriVio) + ".v1." + nameof(IsContactsAllowedKey);
        // ReSharper disable once InconsistentNaming
        private static readonly bool IsContactsAllowedDefault = false;

        private const string IsDocumentsAllowedKey = nameof(ValriVio) + ".v1." + nameof(IsDocumentsAllowedKey);
        // ReSharper disable once InconsistentNaming
        private static readonly bool IsDocumentsAllowedDefault = false;

        /// <summary>
        /// The default is the text of Guid.Empty, so an unset client id reads back as Guid.Empty
        /// through the parse in WebApiClientId.
        /// </summary>
        private const string WebApiClientIdKey = nameof(ValriVio) + ".v1." + nameof(WebApiClientId);
        // ReSharper disable once InconsistentNaming
        private static readonly string WebApiClientIdDefault = Guid.Empty.ToString();

        /// <summary>
        /// The address id and the table type are stored under two keys. LastOpenedAddress treats
        /// the address as saved only when both keys exist.
        /// </summary>
        private const string LastOpenedAddressIdKey = nameof(ValriVio) + ".v2." + nameof(LastOpenedAddressIdKey);
        private const long LastOpenedAddressIdDefault = 0;
        private const string LastOpenedAddressTypeKey = nameof(ValriVio) + ".v2." + nameof(LastOpenedAddressTypeKey);
        private const AddressItemTable LastOpenedAddressTypeDefault = AddressItemTable.QAdressDbf;

        private const string LastOpenedProjectKey = nameof(ValriVio) + ".v2." + nameof(LastOpenedProjectKey);
        /// <summary>
        /// A null default makes LastOpenedProject return null for a domain with nothing stored.
        /// </summary>
        private const string LastOpenedProjectDefault = null;

        private const string LastOpenedMenuKey = nameof(ValriVio) + ".v2." + nameof(LastOpenedMenuKey);
        private const AppMenuType LastOpenedMenuDefault = AppMenuType.Projects;

        private const string LastCacheSyncUtcKey = nameof(ValriVio) + ".v2." + nameof(LastCacheSyncUtcKey);
        // ReSharper disable once InconsistentNaming
        private static readonly DateTime LastCacheSyncUtcDefault = DateTime.MinValue;
        /// <summary>
        /// Both the getter and the setter use this pattern with the invariant culture, so values
        /// round-trip only to the minute; seconds and milliseconds are dropped on save.
        /// </summary>
        private const string LastCacheSyncUtcFormat = "yyyy-dd-MM hh:mm tt";

        private const string IsOfflineSyncOnWifiOnlyKey = nameof(ValriVio) + ".v1." + nameof(IsOfflineSyncOnWifiOnly);
        // ReSharper disable once InconsistentNaming
        private static readonly bool IsOfflineSyncOnWifiOnlyDefault = false;

        // ReSharper disable once InconsistentNaming
        private const string LastCredentialsCheckUtcKey = "v1." + nameof(LastCredentialsCheckUtc);
        // ReSharper disable once InconsistentNaming
        private static readonly long LastCredentialsCheckUtcDefault = DateTime.MinValue.Ticks;

        /// <summary>
        /// Both stores implement IPreferences, so every property works the same way against either
        /// one.
        /// </summary>
        private readonly IPreferences _persistentSettings;
        private readonly IPreferences _inMemorySettings;
        /// <summary>
        /// Names the shared container, used only by UserId and SeldenorDomain. An empty name also
        /// makes MigrateIfRequired return without doing anything.
        /// </summary>
        private readonly string _sharedName;

        /// <summary>
        /// Resolved on every read and write, so switching UsePermanentSettings sends all later
        /// property access to the other store without copying any values.
        /// </summary>
        private IPreferences Settings => UsePermanentSettings
            ? _persistentSettings
            : _inMemorySettings;

        public bool UsePermanentSettings { get; set; }

        public string Login
        {
            // Uses the default container of the current store. The private setter means only
            // SaveUserInformation changes it.
            get => Settings.Get(LoginKey, LoginDefault);
            private set => Settings.Set(LoginKey, value);
        }

        public string Password
        {
            get => Settings.Get(PasswordKey, PasswordDefault);
            private set => Settings.Set(PasswordKey, value);
        }

        public string UserFullName
        {
            get => Settings.Get(UserFullNameKey, UserFullNameDefault);
            private set => Settings.Set(UserFullNameKey, value);
        }

        public string UserId
        {
            // Read and written in the shared container rather than the default one, like
            // SeldenorDomain and unlike the other settings.
            get => Settings.Get(UserIdKey, UserIdDefault, _sharedName);
            private set => Settings.Set(UserIdKey, value, _sharedName);
        }

        public string SeldenorDataUsername
        {
            get => Settings.Get(SeldenorDataUsernameKey, SeldenorDataUsernameDefault);
            set => Settings.Set(SeldenorDataUsernameKey, value);
        }

        public string SeldenorDomain
        {
            // Its current value is the suffix for every per-domain key below, so changing it
            // switches which stored values those properties see.
            get => Settings.Get(SeldenorDomainKey, SeldenorDomainDefault, _sharedName);
            private set => Settings.Set(SeldenorDomainKey, value, _sharedName);
        }

        public string SeldenorWebserviceURL
        {
            get => Settings.Get(SeldenorWebserviceURLKey, SeldenorWebserviceURLDefault);
            set => Settings.Set(SeldenorWebserviceURLKey, value);
        }

        public string SeldenorAdrNr
        {
            get => Settings.Get(SeldenorAdrNrKey, SeldenorAdrNrDefault);
            private set => Settings.Set(SeldenorAdrNrKey, value);
        }

        public string UsergroupMaster
        {
            get => Settings.Get(UsergroupMasterKey, UsergroupMasterDefault);
            private set => Settings.Set(UsergroupMasterKey, value);
        }

        public string[] Usergroups
        {
            get
            {
                // Stored as one JSON array string, e.g. ["a","b"]. An unset or empty value reads
                // as an empty array.
                var str = Settings.Get(UsergroupsKey, UsergroupsDefault);
                if (string.IsNullOrEmpty(str))
                {
                    return new string[0];
                }
                var usergroups = JsonConvert.DeserializeObject<string[]>(str);
                return usergroups;
            }
            set
            {
                // Null and empty input both store the empty default, so the getter returns an
                // empty array for them, not null.
                if (value == null || !value.Any())
                {
                    Settings.Set(UsergroupsKey, UsergroupsDefault);
                    return;
                }
                var usergroups = value.ToArray();
                var str = JsonConvert.SerializeObject(usergroups);
                Settings.Set(UsergroupsKey, str);
            }
        }

        public string[] Domains
        {
            get
            {
                // Uses the same JSON encoding and empty-value handling as Usergroups.
                var str = Settings.Get(DomainsKey, DomainsDefault);
                if (string.IsNullOrEmpty(str))
                {
                    return new string[0];
                }
                var domains = JsonConvert.DeserializeObject<string[]>(str);
                return domains;
            }
            set
            {
                if (value == null || !value.Any())
                {
                    Settings.Set(DomainsKey, DomainsDefault);
                    return;
                }
                var domains = value.ToArray();
                var str = JsonConvert.SerializeObject(domains);
                Settings.Set(DomainsKey, str);
            }
        }

        public bool IsContactsAllowed
        {
            get => Settings.Get(IsContactsAllowedKey, IsContactsAllowedDefault);
            private set => Settings.Set(IsContactsAllowedKey, value);
        }

        public bool IsDocumentsAllowed
        {
            get => Settings.Get(IsDocumentsAllowedKey, IsDocumentsAllowedDefault);
            private set => Settings.Set(IsDocumentsAllowedKey, value);
        }

        public Guid WebApiClientId
        {
            get
            {
                var setting = SeldenorDomain;
                // Scoped per domain: with domain "x" the key is "ValriVio.v1.WebApiClientId.x".
                // Text that does not parse as a Guid reads as Guid.Empty.
                var result = Settings.Get(WebApiClientIdKey + "." + setting, WebApiClientIdDefault);
                return Guid.TryParse(result, out var id) ? id : Guid.Empty;
            }
            set
            {
                var setting = SeldenorDomain;
                Settings.Set(WebApiClientIdKey + "." + setting, value.ToString());
            }
        }

        public AddressIdModel? LastOpenedAddress
        {
            get
            {
                var postfix = "." + SeldenorDomain;
                var idKey = LastOpenedAddressIdKey + postfix;
                var typeKey = LastOpenedAddressTypeKey + postfix;
                // Both keys must exist; otherwise nothing was saved for this domain, or it was
                // cleared, and null is returned.
                if (!Settings.ContainsKey(idKey) || !Settings.ContainsKey(typeKey))
                {
                    return null;
                }

                var id = Settings.Get(idKey, LastOpenedAddressIdDefault);
                // The table type is stored as its int value. An int with no AddressItemTable
                // member gives the default struct instead of an address built from it.
                var type = Settings.Get(typeKey, (int)LastOpenedAddressTypeDefault);
                if(!Enum.IsDefined(typeof(AddressItemTable), type))
                {
                    return default(AddressIdModel);
                }
                var savedAddress = new AddressIdModel(id, (AddressItemTable)type);
                return savedAddress;
            }
            set
            {
                var postfix = "." + SeldenorDomain;
                var idKey = LastOpenedAddressIdKey + postfix;
                var typeKey = LastOpenedAddressTypeKey + postfix;
                // Null removes both keys, so the getter returns null again.
                if (value == null)
                {
                    Settings.Remove(idKey);
                    Settings.Remove(typeKey);
                    return;
                }
                Settings.Set(idKey, value.Value.RecordId);
                Settings.Set(typeKey, (int)value.Value.TableType);
            }
        }

        public string? LastOpenedProject
        {
            get
            {
                var postfix = "." + SeldenorDomain;
                var key = LastOpenedProjectKey + postfix;
                var result = Settings.Get(key, (string)null);
                return result;
            }
            set
            {
                var postfix = "." + SeldenorDomain;
                var key = LastOpenedProjectKey + postfix;
                // Null removes the key rather than storing null, so the getter falls back to its
                // null default.
                if (value == null)
                {
                    Settings.Remove(key);
                    return;
                }
                Settings.Set(key, value);
            }
        }

        public AppMenuType LastOpenedMenu
        {
            get
            {
                var postfix = "." + SeldenorDomain;
                var key = LastOpenedMenuKey + postfix;
                var value = Settings.Get(key, (int)LastOpenedMenuDefault);
                // Stored as an int; a value with no matching AppMenuType member falls back to
                // Projects.
                if (!Enum.IsDefined(typeof(AppMenuType), value))
                {
                    return LastOpenedMenuDefault;
                }
                return (AppMenuType)value;
            }
            set
            {
                var postfix = "." + SeldenorDomain;
                var key = LastOpenedMenuKey + postfix;
                Settings.Set(key, (int)value);
            }
        }

        public DateTime LastCacheSyncUtc
        {
            get
            {
                var setting = SeldenorDomain;
                var value = Settings.Get(LastCacheSyncUtcKey + "." + setting, default(string?));
                // Missing, empty or unparseable text falls back to DateTime.MinValue.
                if (!string.IsNullOrEmpty(value)
                    && DateTime.TryParseExact(value, LastCacheSyncUtcFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                {
                    return result;
                }
                return LastCacheSyncUtcDefault;
            }
            set
            {
                var setting = SeldenorDomain;
                // Only the formatted text is stored, so the value's Kind is lost and the getter
                // returns Unspecified.
                Settings.Set(LastCacheSyncUtcKey + "." + setting, value.ToString(LastCacheSyncUtcFormat, CultureInfo.InvariantCulture));
            }
        }

        public bool IsOfflineSyncOnWifiOnly
        {
            get => Settings.Get(IsOfflineSyncOnWifiOnlyKey, IsOfflineSyncOnWifiOnlyDefault);
            set => Settings.Set(IsOfflineSyncOnWifiOnlyKey, value);
        }

        /// <summary>
        /// Время последней проверки логина и пароля
        /// </summary>
        public DateTime LastCredentialsCheckUtc
        {
            get
            {
                // A missing key reads as DateTime.MinValue. Otherwise the stored tick count is
                // rebuilt into a DateTime whose Kind is Unspecified.
                if (!Settings.ContainsKey(LastCredentialsCheckUtcKey))
                {
                    return DateTime.MinValue;
                }

                return new DateTime(Settings.Get(LastCredentialsCheckUtcKey, LastCredentialsCheckUtcDefault));
            }
            // Stored as Ticks in a long, which keeps full precision, unlike LastCacheSyncUtc.
            set => Settings.Set(LastCredentialsCheckUtcKey, value.Ticks);
        }

        /// <summary>
        /// The persistent store is selected before MigrateIfRequired runs, so migration reads and
        /// writes the persistent store. A null sharedName becomes empty, which skips migration.
        /// </summary>
        public SettingsAdapter(IPreferences permanentSettings, IInMemorySettings inMemorySettings, string? sharedName = "")
        {
            _persistentSettings = permanentSettings ?? throw new ArgumentNullException(nameof(permanentSettings));
            _inMemorySettings = inMemorySettings ?? throw new ArgumentNullException(nameof(inMemorySettings));

            UsePermanentSettings = true;

            _sharedName = sharedName ?? string.Empty;
            MigrateIfRequired();
        }

        /// <summary>
        /// Удалит значения для всех ключей текущего домена.
        /// </summary>
        public void Flush()
        {
            // The suffix is captured before SeldenorDomain is reset below, so the later removals
            // still target the previous domain's keys. Computing it after the reset would hit the
            // keys of the empty domain instead.
            var postfix = "." + SeldenorDomain;

            Settings.Remove(LastOpenedMenuKey + postfix);

            // Resetting to defaults writes empty strings or false rather than removing keys.
            // UserId and SeldenorDomain are reset in the shared container.
            UserFullName = UserFullNameDefault;
            UserId = UserIdDefault;
            SeldenorDataUsername = SeldenorDataUsernameDefault;
            SeldenorDomain = SeldenorDomainDefault;
            SeldenorWebserviceURL = SeldenorWebserviceURLDefault;
            SeldenorAdrNr = SeldenorAdrNrDefault;
            IsContactsAllowed = IsContactsAllowedDefault;
            IsDocumentsAllowed = IsDocumentsAllowedDefault;
            Settings.Remove(LastCacheSyncUtcKey + postfix);
            Settings.Remove(IsOfflineSyncOnWifiOnlyKey);
            Settings.Remove(LastCredentialsCheckUtcKey);
        }

        public void MigrateIfRequired()
        {
            // В версии 1.0.25 множество настроек перенесли в SharedSettings вкладку для Android Share API.
            // Данные, записанные для стандартных настроек платформ, не синхронизируются между приложениями.
            // Поэтому, если идентификатор пользователя не задан, а адаптер настроек - второй, - делаем миграцию всех настроек
            // из стандартного места в новое.
            if (string.IsNullOrEmpty(_sharedName) || !string.IsNullOrEmpty(UserId))
            {
                return;
            }
            // These reads omit the shared name, so they come from the default container. The
            // values are copied into the shared container before the old keys are removed, so a
            // failure in between loses nothing.
            UserId = Settings.Get(UserIdKey, UserIdDefault);
            SeldenorDomain = Settings.Get(SeldenorDomainKey, SeldenorDomainDefault);
            Settings.Remove(SeldenorDomainKey);
            Settings.Remove(UserIdKey);
        }

        /// <summary>
        /// Every argument except the models' inner data is checked for null, and a null argument
        /// throws before anything is written.
        /// </summary>
        public void SaveUserInformation(string login, string password, LoginResponseModel model, LoginResponseModel.DomainModel domain, UsergroupResponseModel usergroup)
        {
            if (login == null)
            {
                throw new ArgumentNullException(nameof(login));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (domain == null)
            {
                throw new ArgumentNullException(nameof(domain));
            }
            if (usergroup == null)
            {
                throw new ArgumentNullException(nameof(usergroup));
            }

            Login = login;
            Password = password;
            // Joins first and last name with one space, e.g. "A" and "B" give "A B". A null part
            // counts as empty, giving " B".
            UserFullName = string.Join(" ", model.Data.Prename, model.Data.Name);
            UserId = model.Data.Username;
            SeldenorDataUsername = model.Data.Username;
            SeldenorDomain = domain.Name;
            SeldenorWebserviceURL = model.Data.DblibWebSrvcURI;
            SeldenorAdrNr = model.Data.AdrNr.ToString();
            UsergroupMaster = usergroup.Data.ValueText;
            // A null or empty group list is stored as the empty default.
            Usergroups = usergroup.Data.ValueArray;
            // Marks the credentials as checked just now, stored as UTC ticks.
            LastCredentialsCheckUtc = DateTime.UtcNow;

            // A null list clears Domains; otherwise only each domain's Name is kept.
            if (model.Data.Domains == null)
            {
                Domains = null;
            }
            else
            {
                Domains = model.Data.Domains.Select(d => d.Name).ToArray();
            }
        }

        /// <summary>
        /// Copies the two license flags into the currently selected store.
        /// </summary>
        public void SaveLicenseInformation(LicenseModel license)
        {
            IsContactsAllowed = license.IsContactsAllowed;
            IsDocumentsAllowed = license.IsDocumentsAllowed;
        }

        /// <summary>
        /// Switching SeldenorDomain makes the per-domain properties read the new domain's keys.
        /// Values saved for the previous domain stay stored under its suffix.
        /// </summary>
        public void UpdateDomain(string domain, UsergroupResponseModel usergroup)
        {
            if (domain == null)
            {
                throw new ArgumentNullException(nameof(domain));
            }
            if (usergroup == null)
            {
                throw new ArgumentNullException(nameof(usergroup));
            }

            SeldenorDomain = domain;
            UsergroupMaster = usergroup.Data.ValueText;
            Usergroups = usergroup.Data.ValueArray;
        }
    }
}
