// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// java.util.Locale from .NET's current culture (a device set to en-US when the culture is invariant).
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo _culture;

        Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public Locale(string language, string country) : this(new CultureInfo(string.IsNullOrEmpty(country) ? language : language + "-" + country))
        {
        }

        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                return new Locale(string.IsNullOrEmpty(culture.Name) ? new CultureInfo("en-US") : culture);
            }
        }

        public string Language => _culture.TwoLetterISOLanguageName;

        public string Country
        {
            get
            {
                var parts = _culture.Name.Split('-');
                return parts.Length > 1 ? parts[parts.Length - 1] : string.Empty;
            }
        }

        public string DisplayName => _culture.DisplayName;

        public string ToLanguageTag() => _culture.Name;

        /// <summary>language_COUNTRY, e.g. "de_CH", as Java writes it.</summary>
        public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
    }
}
