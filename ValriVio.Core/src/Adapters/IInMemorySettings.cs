using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.Adapters
{
	/// <summary>
	/// Preferences that live only as long as the process. The settings adapter keeps a sign-in
	/// here when the user chose not to stay logged in.
	/// </summary>
	public interface IInMemorySettings : IPreferences
	{
	}
}
