/*
 * Groups the separately fetched sections of one address's detail screen. These are the picture,
 * the detail items, the note, the persons, the main contacts and the related projects. Each
 * section keeps its own ApiClientResponse, so the screen can handle every section's outcome on its
 * own. The constructor rejects a null response for any section.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using ValriVio.Core.Models.API;
using ValriVio.Core.ViewModels.Addresses.Projects;

namespace ValriVio.Core.ViewModels.Addresses
{
	[Preserve(AllMembers = true)]
	public struct AddressDetailsContainer
	{
		public ApiClientResponse<string, string> Picture { get; }
		public ApiClientResponse<IList<AddressDetailItemViewModel>, string> Details { get; }
		public ApiClientResponse<string, string> Note { get; }
		public ApiClientResponse<IList<AddressDetailPersonViewModel>, string> Persons { get; }
		public ApiClientResponse<IList<RelatedProjectViewModel>, string> Projects { get; }
		public ApiClientResponse<IList<AddressDetailMainContactViewModel>, string> MainContacts { get; }

		/// <summary>
		/// The constructor takes mainContacts before projects, which is the reverse of the property
		/// order, so callers must pass these two arguments by position carefully.
		/// </summary>
		public AddressDetailsContainer(
			ApiClientResponse<string, string> picture,
			ApiClientResponse<IList<AddressDetailItemViewModel>, string> details,
			ApiClientResponse<string, string> note,
			ApiClientResponse<IList<AddressDetailPersonViewModel>, string> persons,
			ApiClientResponse<IList<AddressDetailMainContactViewModel>, string> mainContacts,
			ApiClientResponse<IList<RelatedProjectViewModel>, string> projects)
		{
			// These checks run only through this constructor; a default(AddressDetailsContainer)
			// skips them and leaves every property null.
			Picture = picture ?? throw new ArgumentNullException(nameof(picture));
			Details = details ?? throw new ArgumentNullException(nameof(details));
			Note = note ?? throw new ArgumentNullException(nameof(note));
			Persons = persons ?? throw new ArgumentNullException(nameof(persons));
			MainContacts = mainContacts ?? throw new ArgumentNullException(nameof(mainContacts));
			Projects = projects ?? throw new ArgumentNullException(nameof(projects));
		}
	}
}
