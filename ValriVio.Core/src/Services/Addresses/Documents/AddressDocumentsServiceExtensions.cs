using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.ViewModels;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.ViewModels.Addresses.Documents;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Container and view model forms of the path-based IAddressDocumentsService calls. A folder is
    /// given as its container plus the opened folders from the root down; SeldenorPath turns that
    /// into the remote path, so every caller builds the same paths and cache keys.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class AddressDocumentsServiceExtensions
    {
        public static Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> GetAddressDocumentsAsync(this IAddressDocumentsService self,
            DocumentsContainer container, IList<AddressDocumentViewModel> parents = null, CancellationToken cancellationToken = default)
        {
            return self.GetAddressDocumentsAsync(SeldenorPath.GetRemotePath(container, GetNames(parents)), cancellationToken);
        }

        public static Task<ApiClientResponse<string, string>> DownloadDocumentAsync(this IAddressDocumentsService self,
            AddressDocumentModel model, CancellationToken cancellationToken = default)
        {
            return self.DownloadDocumentAsync(model.Path, model.Hash, cancellationToken);
        }

        public static Task<ApiClientResponse<SaveDocumentResult, string>> UpdateExistingDocument(this IAddressDocumentsService self,
            AddressDocumentModel model, CancellationToken cancellationToken = default)
        {
            return self.UpdateExistingDocument(model.Path, cancellationToken);
        }

        /// <summary>
        /// stack is the path of opened folders, so the new folder goes into the last one.
        /// </summary>
        public static Task<ApiClientResponse<AddressDocumentViewModel, string>> CreateNewDirectoryAsync(this IAddressDocumentsService self,
            DocumentsContainer container, string newDisplayName, IList<AddressDocumentViewModel> stack, CancellationToken cancellationToken = default)
        {
            return self.CreateNewDirectoryAsync(SeldenorPath.GetDirectoryRemotePath(container, GetNames(stack)), newDisplayName, cancellationToken);
        }

        /// <summary>
        /// Without a stack the document goes straight into the container's root.
        /// </summary>
        public static Task<ApiClientResponse<AddressDocumentViewModel, string>> CreateNewDocumentAsync(this IAddressDocumentsService self,
            DocumentsContainer container, ILocalDocumentModel documentModel, string fileName, IList<AddressDocumentViewModel> stack = null,
            CancellationToken cancellationToken = default)
        {
            return self.CreateNewDocumentAsync(SeldenorPath.GetDirectoryRemotePath(container, GetNames(stack)), fileName, documentModel, cancellationToken);
        }

        public static Task<ApiClientResponse<SaveDocumentResult, string>> DeleteAsync(this IAddressDocumentsService self,
            AddressDocumentViewModel item, CancellationToken cancellationToken = default)
        {
            return self.DeleteDocumentAsync(item.Model.Path, cancellationToken);
        }

        /// <summary>
        /// On success, and when the rename is stored offline, the item shows the new name. Its path
        /// is the one the service reports: the new path on success, the old one while the rename
        /// waits for sync.
        /// </summary>
        public static async Task<ApiClientResponse<SaveDocumentResult, string>> RenameAsync(this IAddressDocumentsService self,
            AddressDocumentViewModel item, string newName, CancellationToken cancellationToken = default)
        {
            var response = await self.RenameDocumentAsync(item.Model.Path, newName, cancellationToken);

            if (response.Data.Result.IsDone())
            {
                item.SetNewName(response.Data.NewRemotePath, newName);
            }

            return new ApiClientResponse<SaveDocumentResult, string>(response.Data.Result, response.Error);
        }

        public static Task<ApiClientResponse<AddressDocumentsBrowserViewModel, string>> LoadDocumentsViewModelAsync(this IAddressDocumentsService self,
            ProjectModel model, IMvxViewModelLoader viewModelLoader, string title)
        {
            return LoadBrowserViewModel(model.CreateDocumentsContainer(), viewModelLoader, title);
        }

        /// <summary>
        /// Only companies (QAddressDbfModel) have documents; for other addresses the data is null
        /// and there is no error.
        /// </summary>
        public static Task<ApiClientResponse<AddressDocumentsBrowserViewModel, string>> LoadDocumentsViewModelAsync(this IAddressDocumentsService self,
            IAddressItemModel model, IMvxViewModelLoader viewModelLoader, string title)
        {
            if (!(model is QAddressDbfModel contactModel))
            {
                return Task.FromResult(new ApiClientResponse<AddressDocumentsBrowserViewModel, string>(data: null));
            }

            return LoadBrowserViewModel(contactModel.CreateDocumentsContainer(), viewModelLoader, title);
        }

        private static Task<ApiClientResponse<AddressDocumentsBrowserViewModel, string>> LoadBrowserViewModel(DocumentsContainer container,
            IMvxViewModelLoader viewModelLoader, string title)
        {
            try
            {
                return Task.FromResult(new ApiClientResponse<AddressDocumentsBrowserViewModel, string>(
                    (AddressDocumentsBrowserViewModel)viewModelLoader.LoadViewModel(new MvxViewModelRequest<AddressDocumentsBrowserViewModel>(),
                    new AddressDocumentsBrowserViewModel.Data
                    {
                        BrowserTitle = title,
                        Container = container
                    }, null, null)));
            }
            catch (Exception ex)
            {
                return Task.FromResult(new ApiClientResponse<AddressDocumentsBrowserViewModel, string>(error: ex.Message));
            }
        }

        /// <summary>
        /// Searches the cached listings of every offline company and project, the folders the
        /// documents provider shows, for entries whose displayed name contains the query,
        /// ignoring case. Folders are walked breadth first from each root, with the same paths the
        /// sync stored them under, and the walk stops once maxResults entries are found. Nothing
        /// is requested from the server. The contact or project list error is returned only when
        /// neither list could be read from the cache.
        /// </summary>
        public static Task<ApiClientResponse<IList<AddressDocumentViewModel>, string>> SearchDocumentsInCacheAsync(this IAddressDocumentsService self,
            IAddressesService addressesService, IProjectsService projectsService, string query, int maxResults,
            CancellationToken cancellationToken = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var containers = new List<DocumentsContainer>();

                    var addressesResponse = await addressesService.GetAllContactsFromCacheAsync(cancellationToken);
                    if (addressesResponse.HasData)
                    {
                        containers.AddRange(addressesResponse.Data
                            .Where(next => next.IsOfflineEnabled && next.Model is QAddressDbfModel)
                            .Select(next => ((QAddressDbfModel)next.Model).CreateDocumentsContainer()));
                    }

                    var projectsResponse = await projectsService.GetAllProjectsFromCacheAsync(cancellationToken);
                    if (projectsResponse.HasData)
                    {
                        containers.AddRange(projectsResponse.Data
                            .Where(next => next.IsOfflineEnabled)
                            .Select(next => next.Model.CreateDocumentsContainer()));
                    }

                    if (!addressesResponse.HasData && !projectsResponse.HasData && (addressesResponse.HasError || projectsResponse.HasError))
                    {
                        return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(addressesResponse.Error ?? projectsResponse.Error);
                    }

                    IList<AddressDocumentViewModel> rvalue = new List<AddressDocumentViewModel>();

                    foreach (var container in containers)
                    {
                        var pending = new Queue<IList<string>>();
                        pending.Enqueue(new List<string>());

                        while (pending.Count > 0 && rvalue.Count < maxResults)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            var parents = pending.Dequeue();
                            var listing = await self.GetAddressDocumentsFromCacheAsync(SeldenorPath.GetRemotePath(container, parents), cancellationToken);
                            if (!listing.HasData)
                            {
                                continue;
                            }

                            foreach (var item in listing.Data)
                            {
                                if (item.Name.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                {
                                    rvalue.Add(item);
                                    if (rvalue.Count >= maxResults)
                                    {
                                        break;
                                    }
                                }

                                if (item.IsDirectory)
                                {
                                    pending.Enqueue(parents.Append(item.Name).ToList());
                                }
                            }
                        }

                        if (rvalue.Count >= maxResults)
                        {
                            break;
                        }
                    }

                    return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(rvalue);
                }
                catch (Exception ex)
                {
                    if (ex.IsTaskCancellation() && cancellationToken.IsCancellationRequested)
                    {
                        return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(data: null);
                    }
                    return new ApiClientResponse<IList<AddressDocumentViewModel>, string>(ex.Message);
                }
            });
        }

        private static IList<string> GetNames(IList<AddressDocumentViewModel> parents)
            => parents?.Select(next => next.Name).ToList();
    }
}
