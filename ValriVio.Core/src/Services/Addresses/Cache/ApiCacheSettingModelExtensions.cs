/*
 * Syncs a stored cache setting with the current list of projects or addresses, matched by model
 * id. Both overloads follow the same rules: a missing match marks the setting removed, and a found
 * one refreshes its documents path and display name. The returned bool tells the caller whether
 * anything may have changed.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Projects;

namespace ValriVio.Core.Services.Addresses.Cache
{
	[Preserve(AllMembers = true)]
	public static class ApiCacheSettingModelExtensions
	{
		public static bool TryUpdate(this ApiCacheSettingModel self, IList<ProjectItemViewModel> projects)
		{
			var project = projects.FirstOrDefault(a => a.Model.GetModelIdForCache() == self.ModelId);

			var result = false;

			var isRemoved = project == null;
			if (self.IsRemoved != isRemoved)
			{
				self.IsRemoved = isRemoved;
				result = true;
			}

			if (!isRemoved)
			{
				self.ModelDocumentsPath = project.Model.GetModelDocumentsPathForCache();
				self.ModelName = project.DisplayedName;
				// Set whenever a match exists, even if path and name were already equal. The
				// result is false only when the item is missing and the removed flag was already
				// true.
				result = true;
			}

			return result;
		}

		public static bool TryUpdate(this ApiCacheSettingModel self, IList<AddressItemViewModel> addresses)
		{
			var address = addresses.FirstOrDefault(a => a.Model.GetModelIdForCache() == self.ModelId);

			var result = false;

			var isRemoved = address == null;
			if (self.IsRemoved != isRemoved)
			{
				self.IsRemoved = isRemoved;
				result = true;
			}

			if (!isRemoved)
			{
				self.ModelDocumentsPath = address.Model.GetModelDocumentsPathForCache();
				self.ModelName = address.DisplayedName;
				result = true;
			}

			return result;
		}
	}
}
