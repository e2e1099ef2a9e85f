using ValriVio.Core.Models.API;
using MvvmCross;

namespace ValriVio.Core.Extensions
{
	/// <summary>
	/// Server features read from the handshake reply. Each feature came with a step of the
	/// server's mobile data version, so a server at that step or above has it.
	/// </summary>
	[Preserve(AllMembers = true)]
	public static class HandshakeResponseModelExtensions
	{
		private const int ExtendedInventoryInfoDataVersion = 1;
		private const int AppointmentGroupsDataVersion = 2;

		public static bool HasExtendedInventoryInfo(this HandshakeResponseModel self)
			=> self.SeldenorMobileDataVersion >= ExtendedInventoryInfoDataVersion;

		public static bool HasAppointmentGroupsFeature(this HandshakeResponseModel self)
			=> self.SeldenorMobileDataVersion >= AppointmentGroupsDataVersion;
	}
}
