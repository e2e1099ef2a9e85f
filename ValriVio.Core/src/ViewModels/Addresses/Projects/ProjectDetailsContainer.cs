using System;
using System.Collections.Generic;
using MvvmCross;
using ValriVio.Core.Models.API;

namespace ValriVio.Core.ViewModels.Addresses.Projects
{
	/// <summary>
	/// The project counterpart of AddressDetailsContainer: one response per section of the
	/// project details, each of which may have failed on its own.
	/// </summary>
	[Preserve(AllMembers = true)]
	public struct ProjectDetailsContainer
	{
		public ApiClientResponse<IList<ProjectDetailItemViewModel>, string> Details { get; }
		public ApiClientResponse<IList<ProjectAddressesViewModel>, string> Addresses { get; }
		public ApiClientResponse<IList<RelatedProjectViewModel>, string> RelatedProjects { get; }

		/// <summary>
		/// Every response is required, even a failed one. Null throws, so consumers never need null
		/// checks on these properties.
		/// </summary>
		public ProjectDetailsContainer(
			ApiClientResponse<IList<ProjectDetailItemViewModel>, string> details,
			ApiClientResponse<IList<ProjectAddressesViewModel>, string> addresses,
			ApiClientResponse<IList<RelatedProjectViewModel>, string> relatedProjects)
		{
			Details = details ?? throw new ArgumentNullException(nameof(details));
			Addresses = addresses ?? throw new ArgumentNullException(nameof(addresses));
			RelatedProjects = relatedProjects ?? throw new ArgumentNullException(nameof(relatedProjects));
		}
	}
}
