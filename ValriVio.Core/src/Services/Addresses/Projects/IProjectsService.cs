/*
 * Declares async access to projects through two list calls, one named for the cache, that both
 * return ProjectItemViewModel lists. A third call returns the details for one project as a
 * ProjectDetailsContainer.
 */
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.ViewModels.Addresses.Projects;
using MvvmCross;
using MvvmCross.Plugin;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses.Projects
{
    [Preserve(AllMembers = true)]
    public interface IProjectsService
    {
        Task<ApiClientResponse<IList<ProjectItemViewModel>, string>> GetAllProjectsAsync(CancellationToken cancellationToken = default);
        Task<ApiClientResponse<IList<ProjectItemViewModel>, string>> GetAllProjectsFromCacheAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a ProjectModel rather than a view model, even though the list calls return view
        /// models. Callers therefore need the underlying model to request details.
        /// </summary>
        Task<ApiClientResponse<ProjectDetailsContainer, string>> GetDetailsAsync(ProjectModel item, CancellationToken cancellationToken = default);
    }
}
