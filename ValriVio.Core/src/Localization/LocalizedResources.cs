/*
 * Looks up strings in the AppStrings resource embedded in this assembly, in the culture the locale
 * adapter reported when the object was built.
 */
using System.Reflection;
using System.Resources;
using ValriVio.Core.Adapters;
using MvvmCross;

namespace ValriVio.Core.Localization
{
	[Preserve(AllMembers = true)]
	public sealed class LocalizedResources
	{
		const string ResourceId = "ValriVio.Core.Localization.AppStrings";
		readonly ResourceManager _resourceManager;
		readonly System.Globalization.CultureInfo _cultureInfo;

		public LocalizedResources(ILocaleAdapter localizeAdapter)
		{
			_resourceManager = new ResourceManager(ResourceId, typeof(LocalizedResources).GetTypeInfo().Assembly);
			// The culture is read once. Strings follow a later locale change only through a new
			// instance.
			_cultureInfo = localizeAdapter.CurrentCultureInfo;
		}

		public string this[string key]
		{
			get
			{
				var value = _resourceManager.GetString(key, _cultureInfo);
                // A missing key returns the key itself, so callers never receive null.
                if (value == null)
                {
                    return key;
                }

                return value;
			}
		}
	}
}
