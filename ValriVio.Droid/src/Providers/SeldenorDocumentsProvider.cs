/*
 * Exposes the user's address and project documents to the Android documents picker as a virtual
 * tree under one root. The Android framework calls the overrides, and each one blocks on an async
 * service call because the provider API is synchronous. Document ids are turned into remote paths,
 * types and parents by an IDocumentsProviderParser, and rows are built by IncludeFile, which also
 * ties each cursor to its parent's change URI. Writes go to a local file first; when a writable
 * descriptor closes, CloseDocumentAsync pushes it back through IAddressDocumentsService. Rename,
 * delete and login changes call NotifyChange so the picker queries again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using FFImageLoading;
using Java.IO;
using Java.Lang;
using Microsoft.Extensions.Logging;
using ValriVio.Core;
using ValriVio.Core.Adapters;
using ValriVio.Core.Extensions;
using ValriVio.Core.Helpers;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Services.Addresses;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.Addresses.Projects;
using ValriVio.Core.Services.UserAuth;
using ValriVio.Core.ViewModels.Addresses;
using ValriVio.Core.ViewModels.Addresses.Documents;
using ValriVio.Core.ViewModels.Addresses.Projects;
using ValriVio.Droid.Helpers;
using ValriVio.Droid.Models;
using ValriVio.Raygun;
using ValriVio.UI.Helpers;
using MvvmCross;
using MvvmCross.Platforms.Android.Core;
using static Android.Provider.DocumentsContract;
using AbstractDocumentsProvider = Android.Provider.DocumentsProvider;

namespace ValriVio.Droid.Providers
{
    /// <summary>
    /// Provider to access Seldenor documents through the Android's DocumentsUI 
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    [Register("ch.seldenor.valrivioapp.providers.SeldenorDocumentsProvider")]
    public class SeldenorDocumentsProvider : AbstractDocumentsProvider
    {
        #region Fields
        /// <summary>
        /// Filled on first use from Context.CacheDir; a new file's local path and every temporary
        /// id resolve under it.
        /// </summary>
        private string _cacheDir;
        /// <summary>
        /// Time limit for the remote rename and delete calls and for the download behind a
        /// thumbnail; the full-file open in OpenDocument is bounded only by the caller's signal.
        /// </summary>
        private readonly TimeSpan MaxExecutionTime = TimeSpan.FromSeconds(4);
        /// <summary>
        /// Caps how many hits QuerySearchDocuments asks the search service for.
        /// </summary>
        private static readonly int MaxSearchResults = 20;
        /// <summary>
        /// Used when the framework passes a null projection; CreateRow fills all of these columns
        /// except the document id column and available bytes.
        /// </summary>
        private static readonly string[] DEFAULT_ROOT_PROJECTION = new string[] {
            Root.ColumnRootId, Root.ColumnMimeTypes,
            Root.ColumnFlags, Root.ColumnIcon, Root.ColumnTitle,
            Root.ColumnSummary, Root.ColumnDocumentId,
            Root.ColumnAvailableBytes
        };

        /// <summary>
        /// Default document columns; IncludeFile writes each of these six for every row.
        /// </summary>
        private static readonly string[] DEFAULT_DOCUMENT_PROJECTION = new string[] {
            Document.ColumnDocumentId, Document.ColumnMimeType,
            Document.ColumnDisplayName, Document.ColumnLastModified,
            Document.ColumnFlags, Document.ColumnSize
        };

        /// <summary>
        /// Each service below is resolved lazily from the MvvmCross container, so none of them may
        /// be touched before OnCreate has initialised MvvmCross.
        /// </summary>
        private string CacheDir => _cacheDir ?? (_cacheDir = Context.CacheDir.AbsolutePath);
        private IAddressesService _addressesService;
        private IAddressesService AddressesService => _addressesService ?? (_addressesService = Mvx.IoCProvider.GetSingleton<IAddressesService>());
        private IProjectsService _projectsService;
        private IProjectsService ProjectsService => _projectsService ?? (_projectsService = Mvx.IoCProvider.GetSingleton<IProjectsService>());
        private IAddressDocumentsService _addressDocumentsService;
        private IAddressDocumentsService AddressDocumentsService => _addressDocumentsService ?? (_addressDocumentsService = Mvx.IoCProvider.GetSingleton<IAddressDocumentsService>());
        private IUserAuthService _userAuthService;
        private IUserAuthService UserAuthService => _userAuthService ?? (_userAuthService = Mvx.IoCProvider.GetSingleton<IUserAuthService>());

        private IDocumentsProviderParser _parser;
        private IDocumentsProviderParser Parser => _parser ?? (_parser = Mvx.IoCProvider.GetSingleton<IDocumentsProviderParser>());
        private IExceptionReporterAdapter _exceptionReporterAdapter;
        private IExceptionReporterAdapter ExceptionReporterAdapter => _exceptionReporterAdapter ??
                                                                      (_exceptionReporterAdapter = Mvx.IoCProvider.GetSingleton<IExceptionReporterAdapter>());
        private ILogger<SeldenorDocumentsProvider> _logger;
        /// <summary>
        /// Unlike the services, the logger is made from the resolved ILoggerFactory rather than
        /// taken as a singleton.
        /// </summary>
        private ILogger<SeldenorDocumentsProvider> Logger => _logger ??
                                                          (_logger = Mvx.IoCProvider
                                                              .Resolve<ILoggerFactory>()
                                                              .CreateLogger<SeldenorDocumentsProvider>());
        #endregion
        #region Constructor
        public SeldenorDocumentsProvider()
        {
        }

        public SeldenorDocumentsProvider(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        #endregion

        /// <summary>
        /// Every query and write checks this first; when it is false, queries return an empty
        /// cursor or null and writes do nothing.
        /// </summary>
        private bool IsUserLoggedIn => UserAuthService.IsAuthenticated;

        #region AbstractDocumentsProvider
        /// <summary>
        /// Runs before any query; it must set up crash reporting and the MvvmCross container,
        /// because every service property depends on them.
        /// </summary>
        public override bool OnCreate()
        {
            RaygunAdapter.Init(Context.ApplicationContext);

            var mvxAndroidSetupSingleton = MvxAndroidSetupSingleton.EnsureSingletonAvailable(Context);
            mvxAndroidSetupSingleton.EnsureInitialized();

            // Guards against a setup that finished without registering services; throwing stops
            // the provider from being created instead of failing later on a null service.
            if (!Mvx.IoCProvider.CanResolve<IAddressesService>())
            {
                Log.Error(nameof(SeldenorDocumentsProvider), "MvvmCross in not initialized");
                throw new IllegalStateException("MvvmCross in not initialized");
            }
            // These handlers notify the roots URI, so the root shows up after login and disappears
            // after logout or a domain change.
            UserAuthService.AuthenticationChanged += OnUserAuthenticationChanged;
            UserAuthService.SelectedDomainChanged += OnSelectedDomainChanged;

            return true;
        }

        public override ICursor QueryRoots(string[] projection)
        {
            Logger.LogTrace("QueryRoots");

            var result = new MatrixCursor(ResolveRootProjection(projection));

            // Returning a cursor with no rows hides the root from the picker while nobody is
            // logged in.
            if (!IsUserLoggedIn)
            {
                return result;
            }

            CreateRow(result);

            return result;
        }

        /// <summary>
        /// Adds the single root row; its document id "root:" is the id the parser resolves to the
        /// Root type in QueryChildDocuments.
        /// </summary>
        private void CreateRow(MatrixCursor result)
        {
            var row = result.NewRow();
            row.Add(Root.ColumnRootId, "root");
            row.Add(Root.ColumnSummary, AppStrings.DocumentsProviderRootSummary);
            // SupportsIsChild lets the framework call IsChildDocument; SupportsCreate and
            // SupportsSearch enable CreateDocument and QuerySearchDocuments for this root.
            row.Add(Root.ColumnFlags, (int)(DocumentRootFlags.SupportsSearch | DocumentRootFlags.SupportsRecents | DocumentRootFlags.SupportsCreate | DocumentRootFlags.SupportsIsChild));
            row.Add(Root.ColumnTitle, Context.GetString(Resource.String.app_name_seldenor));
            row.Add(Root.ColumnDocumentId, "root:");
            row.Add(Root.ColumnMimeTypes, Parser.GetChildMimeTypes());
            row.Add(Root.ColumnIcon, Resource.Mipmap.ic_valrivio);
        }

        /// <summary>
        /// Searches the documents service for the query, limited to MaxSearchResults, and lists
        /// each hit as a file or directory row with its size and date.
        /// </summary>
        public override ICursor QuerySearchDocuments(string rootId, string query, string[] projection)
        {
            Logger.LogTrace("QuerySearchDocuments; rootId: {0}; query: {1}", rootId, query);

            var result = new MatrixCursor(ResolveDocumentProjection(projection));

            // Unlike the other queries, this returns null rather than the empty cursor when logged
            // out.
            if (!IsUserLoggedIn)
            {
                return null;
            }

            // Blocks until the search finishes; if the task faults, Wait throws an
            // AggregateException to the caller.
            var searchTask = AddressDocumentsService.SearchDocumentsInCacheAsync(AddressesService, ProjectsService, query, MaxSearchResults);
            searchTask.Wait();

            var response = searchTask.Result;
            if (response.HasData)
            {
                foreach (var addressDocument in response.Data)
                {
                    IncludeFile(result, Parser.CreateDocumentId(addressDocument.Model.Path), addressDocument.Model.DisplayName,
                        addressDocument.IsDirectory, addressDocument);
                }
            }

            return result;
        }

        /// <summary>
        /// Produces a thumbnail by getting a local copy of the document, then letting the image
        /// library scale it to the hinted size.
        /// </summary>
        public override AssetFileDescriptor OpenDocumentThumbnail(string documentId, Point sizeHint, CancellationSignal signal)
        {
            Logger.LogTrace("OpenDocumentThumbnail; documentId: " + documentId);

            if (!IsUserLoggedIn)
            {
                return null;
            }

            // The token is cancelled by the framework's signal or after MaxExecutionTime,
            // whichever comes first, so a slow download gives up after four seconds.
            var cancellationToken = XamarinCancellationSignal.CreateToken(signal, MaxExecutionTime);
            var localFileName = GetLocalFilePath(documentId, cancellationToken);
            if (string.IsNullOrEmpty(localFileName))
            {
                return null;
            }

            // The library returns the path of a generated file, or null, which is passed on as "no
            // thumbnail".
            var generateTask = ImageService.Instance.GenerateThumbnailAsync(localFileName, sizeHint.X, sizeHint.Y);
            generateTask.Wait();
            var thumbnailFile = generateTask.Result;
            if (thumbnailFile == null)
            {
                return null;
            }

            // Offset 0 with UnknownLength hands the picker the whole thumbnail file.
            return new AssetFileDescriptor(ParcelFileDescriptor.Open(new File(thumbnailFile), ParcelFileMode.ReadOnly),
                0, AssetFileDescriptor.UnknownLength);
        }

        /// <summary>
        /// Returns metadata for one document; IncludeDocument decides which row, if any, goes into
        /// the cursor.
        /// </summary>
        public override ICursor QueryDocument(string documentId, string[] projection)
        {
            Logger.LogTrace("QueryDocument; documentId: {0}, projection: {1}", documentId, projection);

            var result = new MatrixCursor(ResolveDocumentProjection(projection));

            if (!IsUserLoggedIn)
            {
                return result;
            }

            IncludeDocument(result, documentId);

            return result;
        }

        /// <summary>
        /// Lists the children of a directory id, choosing the source by the type the parser reads
        /// from the id.
        /// </summary>
        public override ICursor QueryChildDocuments(string parentDocumentId, string[] projection, string sortOrder)
        {
            Logger.LogTrace("QueryChildDocuments; parentDocumentId: {0},  sortOrder: {1}", parentDocumentId, sortOrder);

            var result = new MatrixCursor(ResolveDocumentProjection(projection));
            if (!IsUserLoggedIn)
            {
                return result;
            }

            try
            {
                // Types not listed here, such as Temp, leave the cursor empty.
                switch (Parser.GetDocumentType(parentDocumentId))
                {
                    case DocumentsProviderItemType.Root:
                        // The top level is two fixed folders; their ids carry no display name, so
                        // IncludeFile asks the parser for one.
                        IncludeFile(result, "root:adressen", string.Empty, isDirectory: true);
                        IncludeFile(result, "root:projekte", string.Empty, isDirectory: true);
                        break;
                    case DocumentsProviderItemType.AddressesRoot:
                        IncludeAddresses(result);
                        break;
                    case DocumentsProviderItemType.ProjectsRoot:
                        IncludeProjects(result);
                        break;
                    case DocumentsProviderItemType.Address:
                    case DocumentsProviderItemType.Project:
                        IncludeAddressDocuments(parentDocumentId, result);
                        break;
                }

            }
            catch (System.Exception e)
            {
                // Any service failure is logged and the rows added so far are still returned, so
                // the picker shows a partial or empty folder instead of an error.
                Logger.LogError(e, "Failed to perform QueryChildDocuments");
            }

            return result;
        }

        /// <summary>
        /// Opens a local copy of the document; only write modes get a close listener that uploads
        /// the file again afterwards.
        /// </summary>
        public override ParcelFileDescriptor OpenDocument(string documentId, string mode, CancellationSignal signal)
        {
            Logger.LogTrace("OpenDocument; mode: {0}", mode);

            if (!IsUserLoggedIn)
            {
                return null;
            }

            // No MaxExecutionTime here, so a full download is limited only by the framework's
            // cancellation signal.
            CancellationToken cancellationToken = XamarinCancellationSignal.CreateToken(signal);
            var fileName = GetLocalFilePath(documentId, cancellationToken);
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            Logger.LogTrace("OpenDocument; file: {0}", fileName);

            var localFile = new File(fileName);
            var parsedMode = ParcelFileDescriptor.ParseMode(mode);
            // Any mode containing 'w' (for example "w", "rw" or "rwt") takes the upload path; "r"
            // falls through to a plain read-only open.
            if (mode.IndexOf('w') != -1)
            {
                try
                {
                    // The close callback is delivered on the main looper, so the upload is moved
                    // to the thread pool to keep that thread free.
                    var handler = new Handler(Context.MainLooper);
                    var listener = new DocumentsProviderOnCloseListener();
                    listener.OnPerformClose += (object s, ParcelFileDescriptor.CloseEventArgs e) =>
                    {
                        if (e.Event != null)
                        {
                            ExceptionReporterAdapter.Log(e.Event);
                            Logger.LogError(e.Event, "OnPerformClose");
                        }
                        else
                        {
                            Logger.LogTrace("A file has been closed");
                            // Fire and forget: the descriptor is already closed, so an upload
                            // failure is not reported back to the app that wrote the file.
                            _ = Task.Run(() => CloseDocumentAsync(documentId, fileName));
                        }

                    };
                    return ParcelFileDescriptor.Open(localFile, parsedMode, handler, listener);
                }
                catch (IOException e)
                {
                    ExceptionReporterAdapter.Log(e);
                    // The provider contract only lets open fail with FileNotFoundException, so the
                    // IO error is reported and then rethrown in that form.
                    throw new FileNotFoundException("Failed to open document with id " + documentId + " and mode " + mode);
                }
            }

            return ParcelFileDescriptor.Open(localFile, parsedMode);
        }

        /// <summary>
        /// Answers purely from the ids through the parser, with no service call and no login check.
        /// </summary>
        public override bool IsChildDocument(string parentDocumentId, string documentId)
        {
            Logger.LogTrace("IsChildDocument; parentDocumentId: {0}; documentId: {1}", parentDocumentId, documentId);

            return Parser.IsChildDocument(parentDocumentId, documentId);
        }

        /// <summary>
        /// Creates an empty local file under the cache directory and returns an id for it; no
        /// remote document exists until a write is closed and CloseDocumentAsync runs.
        /// </summary>
        public override string CreateDocument(string parentDocumentId, string mimeType, string displayName)
        {
            Logger.LogTrace("CreateDocument; parentDocumentId: {0}", parentDocumentId);

            if (!IsUserLoggedIn)
            {
                return null;
            }

            // The parent path without its root plus a backslash and the display name forms the
            // relative cache path, which is also the base of the returned temporary id.
            var docIdNoRoot = Parser.GetDocIdNoRoots(parentDocumentId) + "\\" + displayName;
            var localFile = new File(CacheDir, docIdNoRoot);

            try
            {
                // The canonical path check rejects names such as "..\\x" that would land outside
                // the cache directory.
                if (!IsWithinCacheDir(localFile))
                {
                    throw new FileNotFoundException("Failed to create document with name " + displayName + " and documentId " + parentDocumentId);
                }

                // CreateNewFile returns false when the file already exists; that result is
                // ignored, so an existing cache file is reused.
                localFile.CreateNewFile();
                localFile.SetWritable(true);
                localFile.SetReadable(true);
            }
            catch (IOException)
            {
                throw new FileNotFoundException("Failed to create document with name " + displayName + " and documentId " + parentDocumentId);
            }

            // The returned id goes back to the picker, which uses it in later OpenDocument and
            // QueryDocument calls.
            var rvalue = Parser.CreateTemporaryDocId(docIdNoRoot);
            Logger.LogTrace("CreateDocument; rvalue: {0}", rvalue);

            return rvalue;
        }

        /// <summary>
        /// Renames remotely and returns the new id, or null when the service does not report
        /// success.
        /// </summary>
        public override string RenameDocument(string documentId, string displayName)
        {
            Logger.LogTrace("RenameDocument; documentId: " + documentId + ", displayName: " + displayName);

            if (!IsUserLoggedIn)
            {
                return null;
            }

            // Both ids are computed before the call: the new id is returned to the caller, and the
            // parent id is used to refresh the listing.
            var docIdNoRoot = Parser.GetDocIdNoRoots(documentId);
            var newDocId = Parser.CreateDocumentId(SeldenorPath.GetRemotePathRenamed(docIdNoRoot, displayName));
            var parentDocumentId = Parser.CreateDocumentId(SeldenorPath.GetParentDirectoryRemotePath(docIdNoRoot));

            // Cancelling after MaxExecutionTime makes Wait throw an AggregateException instead of
            // hanging the caller.
            var documentCancel = new CancellationTokenSource();
            documentCancel.CancelAfter(MaxExecutionTime);

            var renameTask = AddressDocumentsService.RenameDocumentAsync(docIdNoRoot, displayName, documentCancel.Token);
            renameTask.Wait();
            // Success means the nested result reports IsDone; any other outcome returns null
            // without notifying anyone.
            if (renameTask.Result.Data.Result.IsDone())
            {
                Logger.LogTrace("RenameDocument; document was renamed, new documentId: {0}", newDocId);

                // Notifying the parent's URI matches the notification URI IncludeFile sets on
                // child listings, so open folder views reload.
                var parentUri = DocumentsContract.BuildDocumentUri(Context.GetString(Resource.String.app_domain_documents_provider), parentDocumentId);
                Context.ContentResolver.NotifyChange(parentUri, null);
                return newDocId;
            }

            return null;
        }

        /// <summary>
        /// Deletes remotely with the same four-second limit; on success only the parent listing is
        /// notified, and a failure is silent.
        /// </summary>
        public override void DeleteDocument(string documentId)
        {
            Logger.LogTrace("DeleteDocument; documentId: {0}", documentId);

            if (!IsUserLoggedIn)
            {
                return;
            }

            var docIdNoRoot = Parser.GetDocIdNoRoots(documentId);
            var parentDocumentId = Parser.CreateDocumentId(SeldenorPath.GetParentDirectoryRemotePath(docIdNoRoot));

            var documentCancel = new CancellationTokenSource();
            documentCancel.CancelAfter(MaxExecutionTime);

            var deleteTask = AddressDocumentsService.DeleteDocumentAsync(docIdNoRoot, documentCancel.Token);
            deleteTask.Wait();
            if (deleteTask.Result.Data.IsDone())
            {
                Logger.LogTrace("DeleteDocument; document {0} was deleted", documentId);

                var parentUri = DocumentsContract.BuildDocumentUri(Context.GetString(Resource.String.app_domain_documents_provider), parentDocumentId);
                Context.ContentResolver.NotifyChange(parentUri, null);
            }
        }

        /// <summary>
        /// Derives the MIME type from the id's extension alone, with no lookup of whether the id is
        /// a directory.
        /// </summary>
        public override string GetDocumentType(string documentId)
        {
            Logger.LogTrace("GetDocumentType; documentId: {0}", documentId);

            return GetTypeForName(documentId);
        }
        #endregion
        #region Handle Children
        /// <summary>
        /// Lists the address folders under "root:adressen".
        /// </summary>
        private void IncludeAddresses(MatrixCursor result)
        {
            var allAddressesTask = AddressesService.GetAllContactsAsync();
            allAddressesTask.Wait();

            var allAddressesResponse = allAddressesTask.Result;
            if (allAddressesResponse.HasData)
            {
                // Add only addresses that are available offline and that are from type QAddressDbf
                var addresses = allAddressesResponse.Data.Where(d => d.IsOfflineEnabled && d.Model is QAddressDbfModel);
                // Only offline-enabled QAddressDbfModel entries are shown, so the address number
                // used below always comes from that model type.
                foreach (var address in addresses)
                {
                    Logger.LogTrace("IncludeAddresses; DisplayedName: {0}, AddressNr: {1}", address.DisplayedName, address.Model.AddressNr);
                    // For AddressNr 1042 the id is "root:adressen\\1042"; IncludeDocument finds
                    // the address again by matching the suffix "\\1042".
                    IncludeFile(result, "root:adressen" + @"\" + address.Model.AddressNr.ToString(), address.DisplayedName,
                               isDirectory: true);
                }
            }
        }

        /// <summary>
        /// Lists offline-enabled projects; each project's ProjectDocPath becomes its document id.
        /// </summary>
        private void IncludeProjects(MatrixCursor result)
        {
            var allProjectsTask = ProjectsService.GetAllProjectsAsync();
            allProjectsTask.Wait();

            var allProjectsResponse = allProjectsTask.Result;
            if (allProjectsResponse.HasData)
            {
                // Add only projects that are available offline
                var projects = allProjectsResponse.Data.Where(d => d.IsOfflineEnabled);
                foreach (var project in projects)
                {
                    var docPath = project.Model.ProjectDocPath;
                    // One trailing backslash is removed, so "P\\Proj1\\" becomes "P\\Proj1";
                    // IncludeDocument accepts the path with or without it.
                    if (docPath.EndsWith('\\'))
                    {
                        docPath = docPath.Remove(docPath.Length - 1);
                    }

                    Logger.LogTrace("IncludeProjects; DisplayedName: {0}, ProjectDocPath: {1}", project.DisplayedName, project.Model.ProjectDocPath);
                    IncludeFile(result, Parser.CreateDocumentId(docPath), project.DisplayedName, isDirectory: true);
                }
            }
        }

        /// <summary>
        /// Lists the files and subfolders of an address or project folder.
        /// </summary>
        private void IncludeAddressDocuments(string parentDocumentId, MatrixCursor result)
        {
            // The parent id is stripped of its root and normalised as a directory path before the
            // documents service is asked for its contents.
            var docsContainer = new DocumentsContainer(SeldenorPath.GetNormalizedDirectoryPath(Parser.GetDocIdNoRoots(parentDocumentId)));
            var addressDocumentsTask = AddressDocumentsService.GetAddressDocumentsAsync(docsContainer);
            addressDocumentsTask.Wait();

            var addressDocumentsResponse = addressDocumentsTask.Result;
            // Each entry's Model.Path becomes the child id, and the view model is passed on so the
            // row gets its size and change date.
            foreach (var addressDocument in addressDocumentsResponse.Data)
            {
                IncludeFile(result, Parser.CreateDocumentId(addressDocument.Model.Path), addressDocument.Name, addressDocument.IsDirectory, addressDocument);
            }
        }
        #endregion
        #region Handle Document
        /// <summary>
        /// Builds the single row for QueryDocument: fixed ids are answered directly, and other ids
        /// are looked up in their parent's listing.
        /// </summary>
        private void IncludeDocument(MatrixCursor result, string documentId)
        {
            var documentIdNoRoot = Parser.GetDocIdNoRoots(documentId);
            var parentDocumentId = SeldenorPath.GetParentDirectoryRemotePath(documentIdNoRoot);

            Logger.LogTrace("IncludeDocument; queryDocument: {0}, parentDocumentId: {1}", documentId, parentDocumentId);

            // Temp, Root and the two top folders are answered without any service call.
            var type = Parser.GetDocumentType(documentId);

            switch (type)
            {
                case DocumentsProviderItemType.Temp:
                    IncludeFile(result, documentId,
                        displayName: SeldenorPath.GetDisplayedName(documentId),
                        isDirectory: false);
                    return;
                case DocumentsProviderItemType.Root:
                    IncludeFile(result, documentId, Context.GetString(Resource.String.app_name_seldenor), isDirectory: true);
                    return;
                case DocumentsProviderItemType.AddressesRoot:
                case DocumentsProviderItemType.ProjectsRoot:
                    IncludeFile(result, documentId, string.Empty, isDirectory: true);
                    return;
            }

            // The parent's type picks where to look; if no match is found, the cursor is left
            // empty and the method still returns.
            var parentType = Parser.GetParentDocumentType(parentDocumentId);
            switch (parentType)
            {
                case DocumentsProviderItemType.AddressesRoot:
                    {
                        // The address is found by the number at the end of the id, matching the
                        // ids built in IncludeAddresses.
                        var addressesTask = AddressesService.GetAllContactsFromCacheAsync();
                        addressesTask.Wait();

                        if (addressesTask.Result.HasData)
                        {
                            var address = addressesTask.Result.Data
                                .FirstOrDefault(d => d.Model is QAddressDbfModel && documentIdNoRoot.EndsWith("\\" + d.Model.AddressNr.ToString()));
                            if (address != null)
                            {
                                IncludeFile(result, documentId, address.DisplayedName, isDirectory: true);
                            }
                        }
                    }
                    return;
                case DocumentsProviderItemType.ProjectsRoot:
                    {
                        var projectsTask = ProjectsService.GetAllProjectsFromCacheAsync();
                        projectsTask.Wait();

                        if (projectsTask.Result.HasData)
                        {
                            // Accepts both forms because IncludeProjects strips a trailing
                            // backslash from ProjectDocPath before building ids.
                            var project = projectsTask.Result.Data.
                                FirstOrDefault(d => documentIdNoRoot == d.Model.ProjectDocPath || documentIdNoRoot + "\\" == d.Model.ProjectDocPath);
                            if (project != null)
                            {
                                IncludeFile(result, documentId, project.DisplayedName, isDirectory: true);
                            }
                        }
                    }
                    return;
                case DocumentsProviderItemType.Address:
                case DocumentsProviderItemType.Project:
                    {
                        var addessDocumentsTask = AddressDocumentsService.GetAddressDocumentsFromCacheAsync(parentDocumentId);
                        addessDocumentsTask.Wait();

                        if (addessDocumentsTask.Result.HasData)
                        {
                            // The document is matched by its exact path within the parent's
                            // listing.
                            var addressDocument = addessDocumentsTask.Result.Data
                                .FirstOrDefault(d => d.Model.Path == documentIdNoRoot);
                            if (addressDocument != null)
                            {
                                IncludeFile(result, documentId, addressDocument.Name, addressDocument.IsDirectory);
                            }
                            else
                            {
                                // When the listing has no entry, a locally downloaded copy still
                                // yields a row, with the display name from the parser and size and
                                // date set to 0.
                                var downloadTask = AddressDocumentsService.GetDownloadedDocumentAsync(documentIdNoRoot, null);
                                downloadTask.Wait();
                                if (downloadTask.Result.HasData)
                                {
                                    IncludeFile(result, documentId);
                                }
                            }
                        }
                    }
                    return;
            }

            // Any other parent type gets a plain file row whose name comes from the parser.
            IncludeFile(result, documentId, string.Empty, isDirectory: false);
        }
        #endregion
        #region Handle File
        /// <summary>
        /// Appends one document row, working out flags, MIME type, size, date and name from the id
        /// and, when given, the view model.
        /// </summary>
        private void IncludeFile(MatrixCursor result, string docId, string displayName = null, bool isDirectory = false, AddressDocumentViewModel addressDocument = null)
        {
            Logger.LogTrace("IncludeFile; docId: {0}, isDirectory: {1}", docId, isDirectory);

            DocumentContractFlags flags = 0;

            if (isDirectory)
            {
                // Directories accept new files unless the parser marks the id read-only; they get
                // no other flags.
                if (!Parser.IsReadonlyDirectory(docId))
                {
                    flags |= DocumentContractFlags.DirSupportsCreate;
                }
            }
            else
            {
                // Every file is writable and deletable; rename, copy and move are added only when
                // ApiHelper reports support for them.
                flags |= DocumentContractFlags.SupportsWrite;
                flags |= DocumentContractFlags.SupportsDelete;
                if (ApiHelper.HasDocumentsProviderSupportsRename)
                {
                    flags |= DocumentContractFlags.SupportsRename;
                }
                if (ApiHelper.HasDocumentsProviderSupportsCopy)
                {
                    flags |= DocumentContractFlags.SupportsMove;
                    flags |= DocumentContractFlags.SupportsCopy;
                }
            }

            var mimeType = GetTypeForFile(isDirectory, docId);
            // Directories have the directory MIME type, so only files with an image extension
            // advertise thumbnails.
            if (mimeType.StartsWith("image/"))
            {
                flags |= DocumentContractFlags.SupportsThumbnail;
            }

            MatrixCursor.RowBuilder row = result.NewRow();
            row.Add(Document.ColumnDocumentId, docId);
            row.Add(Document.ColumnMimeType, mimeType);
            row.Add(Document.ColumnFlags, (int)flags);
            // Rows without a model, such as root folders or temporary files, report size 0 and
            // modification time 0.
            var hasNoModel = addressDocument?.Model == null;
            row.Add(Document.ColumnSize, hasNoModel ? 0L : addressDocument.Model.Size);
            row.Add(Document.ColumnLastModified, hasNoModel ? 0L : addressDocument.Model.ChangeDateTime.ToUnixTimeMilliseconds());
            // An empty or null name falls back to the parser's name for the id.
            row.Add(Document.ColumnDisplayName, string.IsNullOrEmpty(displayName)
                ? Parser.GetRowDisplayName(docId)
                : displayName);

            // The notification URI is set on the whole cursor, so in a listing the last row's
            // parent wins; all children share one parent, so that URI is the folder itself.
            var documentIdNoRoot = Parser.GetDocIdNoRoots(docId);
            if (!string.IsNullOrEmpty(documentIdNoRoot))
            {
                var parentPath = SeldenorPath.GetParentDirectoryRemotePath(documentIdNoRoot);
                if (!string.IsNullOrEmpty(parentPath))
                {
                    var parentDocumentId = Parser.CreateDocumentId(parentPath);
                    result.SetNotificationUri(
                        Context.ContentResolver,
                        DocumentsContract.BuildDocumentUri(
                            Context.GetString(Resource.String.app_domain_documents_provider),
                            parentDocumentId));
                }
            }
        }
        #endregion
        #region Close Document
        /// <summary>
        /// Runs after a writable descriptor closes: a temporary id is uploaded as a new document
        /// into its parent folder, and any other id updates the existing remote document.
        /// </summary>
        public async Task CloseDocumentAsync(string documentId, string realFilePath)
        {
            Logger.LogTrace("CloseDocumentAsync; documentId: {0}, realFilePath: {1}", documentId, realFilePath);

            // The temp branch rebuilds the local cache path, the display name and the remote
            // parent from the id itself.
            if (Parser.IsTemporaryDocument(documentId))
            {
                var fileName = GetFileNameForTempDocId(documentId);
                var displayedName = SeldenorPath.GetDisplayedName(documentId);
                var parentDocumentRemotePath = SeldenorPath.GetParentDirectoryRemotePath(documentId);

                var docsContainer = new DocumentsContainer(Parser.GetDocIdNoRoots(parentDocumentRemotePath));
                var localDocument = new FileDocumentModel(fileName);

                await AddressDocumentsService.CreateNewDocumentAsync(docsContainer, localDocument, displayedName).ConfigureAwait(false);
            }
            else
            {
                // Non-temporary ids are addressed by their remote path, the id without its root.
                await AddressDocumentsService.UpdateExistingDocument(Parser.GetDocIdNoRoots(documentId)).ConfigureAwait(false);
            }
        }
        #endregion

        /// <summary>
        /// Directories always get the directory MIME type; files are typed by extension.
        /// </summary>
        private string GetTypeForFile(bool isDirectory, string docId)
        {
            if (isDirectory)
            {
                return Document.MimeTypeDir;
            }

            return GetTypeForName(docId);
        }

        /// <summary>
        /// Looks the extension up in Android's MimeTypeMap, and uses "application/octet-stream"
        /// when there is no dot or the extension is unknown.
        /// </summary>
        private string GetTypeForName(string name)
        {
            // The last dot of the whole id is used, so in "root:a.b\\c" the text "b\\c" becomes
            // the extension, finds no type, and the fallback is returned.
            var lastDot = name.LastIndexOf('.');
            if (lastDot >= 0)
            {
                var extension = name.Substring(lastDot + 1);
                var mime = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                if (mime != null)
                {
                    return mime;
                }
            }

            return "application/octet-stream";
        }

        /// <summary>
        /// Maps a temporary id to its file in the cache directory, throwing FileNotFoundException
        /// when the id has no root or points outside the cache.
        /// </summary>
        private string GetFileNameForTempDocId(string docId)
        {
            // The search starts at index 1, so a colon at position 0 does not count; for
            // "root:x\\a.txt" the split is at 4 and the path is "x\\a.txt".
            var splitIndex = docId.IndexOf(':', 1);
            if (splitIndex < 0)
            {
                throw new FileNotFoundException("Missing root for " + docId);
            }

            var path = docId.Substring(splitIndex + 1);
            var fullPath = System.IO.Path.Combine(CacheDir, path);
            if (!IsWithinCacheDir(new File(fullPath)))
            {
                throw new FileNotFoundException("Invalid path for " + docId);
            }

            return fullPath;
        }

        /// <summary>
        /// Compares canonical paths, so ".." segments and links are resolved before the check.
        /// </summary>
        private bool IsWithinCacheDir(File file)
        {
            var basePath = new File(CacheDir).CanonicalPath;
            var filePath = file.CanonicalPath;
            // Adding the separator keeps "/cache2/f" from matching base "/cache" and also rejects
            // the cache directory itself.
            return filePath.StartsWith(basePath + File.Separator, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a local path for any document: temporary ids point at the cache file, and others
        /// are downloaded first.
        /// </summary>
        private string GetLocalFilePath(string documentId, CancellationToken cancellationToken)
        {
            string localFileName;

            if (Parser.GetDocumentType(documentId) == DocumentsProviderItemType.Temp)
            {
                localFileName = GetFileNameForTempDocId(documentId);
            }
            else
            {
                // The caller's token bounds the download; cancellation or a failure shows up as an
                // AggregateException from Wait.
                var documentTask = AddressDocumentsService.DownloadDocumentAsync(
                    Parser.GetDocIdNoRoots(documentId), null, cancellationToken);
                documentTask.Wait();

                // The service's data is the local path; callers treat null or empty as "not
                // available" and return null.
                localFileName = documentTask.Result.Data;
            }

            return localFileName;
        }

        /// <summary>
        /// A null projection means the framework wants the default columns.
        /// </summary>
        private static string[] ResolveRootProjection(string[] projection) => projection ?? DEFAULT_ROOT_PROJECTION;

        private static string[] ResolveDocumentProjection(string[] projection) => projection ?? DEFAULT_DOCUMENT_PROJECTION;

        /// <summary>
        /// Uses Application.Context and notifies the roots URI, so the picker queries QueryRoots
        /// again and the root appears or disappears.
        /// </summary>
        private void DocumentProviderNotifyChange()
        {
            var appContext = Application.Context;
            var uri = DocumentsContract.BuildRootsUri(appContext.GetString(Resource.String.app_domain_documents_provider));
            appContext.ContentResolver.NotifyChange(uri, null);
        }

        /// <summary>
        /// Both events lead to the same roots refresh, because either one can change whether a root
        /// should be listed.
        /// </summary>
        private void OnUserAuthenticationChanged(object sender, AuthenticationEventArgs e) => DocumentProviderNotifyChange();
        private void OnSelectedDomainChanged(object sender, SelectedDomainEventArgs e) => DocumentProviderNotifyChange();
    }
}
