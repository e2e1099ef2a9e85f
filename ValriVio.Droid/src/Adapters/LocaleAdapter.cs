using System.Globalization;
using ValriVio.Core.Adapters;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    /// <summary>
    /// Follows the device's language: the culture is read from the Java default locale on every
    /// access, so a language change in the system settings is picked up.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LocaleAdapter : ILocaleAdapter
    {
        public CultureInfo CurrentCultureInfo
        {
            get
            {
                // Java writes "de_CH" where .NET expects "de-CH"; a locale .NET does not know
                // falls back to the process culture.
                var languageTag = Java.Util.Locale.Default.ToString().Replace('_', '-');
                try
                {
                    return new CultureInfo(languageTag);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.CurrentCulture;
                }
            }
        }
    }
}
