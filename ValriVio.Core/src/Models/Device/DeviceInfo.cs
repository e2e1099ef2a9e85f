/*
 * Immutable holder for the device's manufacturer, model and code name.
 */
using System;
using MvvmCross;

namespace ValriVio.Core.Models.Device
{
	/// <summary>
	/// A container class containing manufacturer information.
	/// </summary>
	[Preserve(AllMembers = true)]
	public sealed class DeviceInfo
    {
		public string CodeName { get; }
		public string Manufacturer { get; }
		public string Model { get; }

		public DeviceInfo(string manufacturer, string model, string codeName)
		{
			// Any null argument throws ArgumentNullException; empty strings are accepted.
			Manufacturer = manufacturer ?? throw new ArgumentNullException(nameof(manufacturer));
			Model = model ?? throw new ArgumentNullException(nameof(model));
			CodeName = codeName ?? throw new ArgumentNullException(nameof(codeName));
		}
	}
}
