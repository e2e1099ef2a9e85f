/*
 * Keeps a local copy of each remote document under the Downloads storage directory and tracks
 * offline changes to those documents as SQLite rows scoped to the current database user id and
 * domain. Each cached file's location comes from BuildLocalPathAsync, which maps a remote path to
 * its parent directory plus displayed name inside Downloads. The Mark*OfflineAsync methods move an
 * OfflineDocumentItemModel row between Created, Modified, Unmodified and Deleted with IsUploaded
 * false, then mirror the result into OfflineDocumentProviderItemModel rows.
 * MarkAsUploadedOfflineAsync closes a pending row, and CleanDownloadsCacheAsync removes cached
 * files that no pending row refers to.
 */
using ValriVio.Core.Adapters;
using ValriVio.Core.Models;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Storage;
using MvvmCross;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses.Documents
{
    /// <summary>
    /// Tells the MvvmCross linker to keep every member, so members reached only through the
    /// interface or reflection are not stripped.
    /// </summary>
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public class DocumentStorageService : IDocumentStorageService
    {
        private readonly IDocumentHashService _hashService;
        /// <summary>
        /// Besides running queries, supplies DatabaseUserId and DatabaseDomain, which every query
        /// and every new row here uses to scope data to the current account.
        /// </summary>
        private readonly ISQLiteDatabase _database;
        private readonly ILocalFileStorageAdapter _localFileStorageAdapter;
        private readonly ILogger<DocumentStorageService> _logger;

        /// <summary>
        /// Stores the injected services as given; no argument is checked, so a null dependency only
        /// fails when a method first uses it.
        /// </summary>
        public DocumentStorageService(
          IDocumentHashService hashService,
          ISQLiteDatabase database,
          ILocalFileStorageAdapter localFileStorageAdapter,
          ILogger<DocumentStorageService> logger)
        {
            _hashService = hashService;
            _database = database;
            _localFileStorageAdapter = localFileStorageAdapter;
            _logger = logger;
        }

        /// <summary>
        /// Removes files first and directories second: the first pass can empty directories, which
        /// the second pass then finds and deletes.
        /// </summary>
        public async Task CleanDownloadsCacheAsync()
        {
            // Builds the keep set: the local path of every pending offline document, with all
            // paths resolved concurrently through Task.WhenAll.
            var offlineDocuments = (await Task.WhenAll((await GetOfflineDocumentsAsync()).Select(next => BuildLocalPathAsync(next.RemotePath)))).ToList();
            // Except compares strings exactly, so a cached file survives only if its enumerated
            // path matches the BuildLocalPathAsync result character for character.
            string[] array = System.IO.Directory.EnumerateFiles(await _localFileStorageAdapter.GetLocalFilePathAsync(LocalStorageDirectory.Downloads), "*.*", SearchOption.AllDirectories).Except(offlineDocuments).ToArray();
            foreach (string path in array)
                await _localFileStorageAdapter.DeleteAsync(path);
            // A directory counts as empty when no file exists anywhere beneath it, so a directory
            // holding only empty subdirectories is also deleted.
            array = (await _localFileStorageAdapter.GetDirectoriesAsync(LocalStorageDirectory.Downloads)).Select(next => next.FullName).Where(next => System.IO.Directory.EnumerateFiles(next, "*.*", SearchOption.AllDirectories).Any() == false).ToArray();
            foreach (string path in array)
                await _localFileStorageAdapter.DeleteAsync(path);
        }

        /// <summary>
        /// Deletes only the cached file; any offline or provider row for the path is left
        /// unchanged.
        /// </summary>
        public async Task DeleteDocumentContentAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");

            string localPath = await BuildLocalPathAsync(remotePath);
            await _localFileStorageAdapter.DeleteAsync(localPath);
        }

        /// <summary>
        /// True when any pending row exists for the path, whatever its status, so Created,
        /// Renamed-only and Deleted entries all count as modified.
        /// </summary>
        public Task<bool> IsModifiedAsync(string remotePath) => _database.RunInSQLiteContextAsync(async sqlite =>
        {
            var userId = _database.DatabaseUserId;
            var domain = _database.DatabaseDomain;
            OfflineDocumentItemModel first = await sqlite.Table<OfflineDocumentItemModel>().FirstOrDefaultAsync(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.RemotePath == remotePath && next.IsUploaded == false);
            return first != null;
        }, "IsModifiedAsync");

        /// <summary>
        /// Returns models only for documents created offline in the given remote directory that
        /// still have a cached file.
        /// </summary>
        public async Task<IList<AddressDocumentModel>> GetDocumentsCreatedOfflineAsync(
          string remoteDirectoryPath)
        {
            // The SQL query selects every pending Created row; the parent-directory filter with
            // IsEqualParentPath runs afterwards in memory on that list.
            var offlineDocuments = ((await _database.RunInSQLiteContextAsync((sqlite) =>
            {
                var userId = _database.DatabaseUserId;
                var domain = _database.DatabaseDomain;
                return sqlite.Table<OfflineDocumentItemModel>().Where(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.Status == OfflineDocumentItemStatus.Created && next.IsUploaded == false).ToListAsync();
            }, "GetDocumentsCreatedOfflineAsync")).Where(next => next.IsEqualParentPath(remoteDirectoryPath))).ToList();
            IList<AddressDocumentModel> rvalue = new List<AddressDocumentModel>(offlineDocuments.Count);
            foreach (OfflineDocumentItemModel offlineDocument in offlineDocuments)
            {
                // Rows whose cached file has gone missing are skipped, so the result can be
                // shorter than the list of matching rows.
                if (await HasLocalFileAsync(offlineDocument))
                {
                    var documentModel = await GetAddressDocumentModelAsync(offlineDocument);
                    rvalue.Add(documentModel);
                }
            }
            return rvalue;
        }

        /// <summary>
        /// Counts pending rows of every status, so offline deletions and renames are included in
        /// the number.
        /// </summary>
        public Task<int> GetOfflineDocumentsCountAsync() => _database.RunInSQLiteContextAsync(sqlite =>
        {
            var userId = _database.DatabaseUserId;
            var domain = _database.DatabaseDomain;
            return sqlite.Table<OfflineDocumentItemModel>().Where(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.IsUploaded == false).CountAsync();
        }, "GetOfflineDocumentsCountAsync");

        /// <summary>
        /// The explicit IList type argument lets the lambda's List result satisfy the declared
        /// return type.
        /// </summary>
        public Task<IList<OfflineDocumentItemModel>> GetOfflineDocumentsAsync() => _database.RunInSQLiteContextAsync<IList<OfflineDocumentItemModel>>(async sqlite =>
        {
            var userId = _database.DatabaseUserId;
            var domain = _database.DatabaseDomain;
            return await sqlite.Table<OfflineDocumentItemModel>().Where(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.IsUploaded == false).ToListAsync();
        }, "GetOfflineDocumentsAsync");

        /// <summary>
        /// Loads all pending rows, then keeps those whose RemotePath begins with the container
        /// prefix, ignoring case; this is a plain string prefix test in memory.
        /// </summary>
        public async Task<IList<OfflineDocumentItemModel>> GetOfflineDocumentsAsync(
          DocumentsContainer container)
        {
            return (await GetOfflineDocumentsAsync()).Where(next => next.RemotePath.StartsWith(container.PathPrefix, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// Writes the content to the cache first and only then records a Created row, so the file
        /// exists before the row that refers to it.
        /// </summary>
        public async Task<AddressDocumentModel> CreateOfflineDocumentAsync(
          string remotePath,
          ILocalDocumentModel documentModel,
          CancellationToken cancellationToken = default(CancellationToken))
        {
            AddressDocumentModel model = await WriteDocumentContentAsync(remotePath, documentModel, cancellationToken);
            var userId = _database.DatabaseUserId;
            var domain = _database.DatabaseDomain;
            var offline = new OfflineDocumentItemModel()
            {
                SeldenorUserId = userId,
                SeldenorDomain = domain,
                RemotePath = remotePath,
                IsUploaded = false,
                Status = OfflineDocumentItemStatus.Created
            };
            int insertStatus = await _database.RunInSQLiteContextAsync((sqlite) =>
            {
                // InsertOrReplace overwrites any existing row with the same key instead of failing
                // on a duplicate.
                return sqlite.InsertOrReplaceAsync(offline);
            }, "CreateOfflineDocumentAsync");
            // Exactly one affected row counts as success; otherwise the method returns null, while
            // the file written above stays in the cache.
            bool isSaved = insertStatus == 1;
            if (isSaved)
                await ModifyOfflineProviderDocumentAsync(offline);
            return isSaved ? model : null;
        }

        /// <summary>
        /// Copies the document's stream into the cache file for the remote path and describes the
        /// written file.
        /// </summary>
        public async Task<AddressDocumentModel> WriteDocumentContentAsync(
          string remotePath,
          ILocalDocumentModel documentModel,
          CancellationToken cancellationToken = default(CancellationToken))
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            if (documentModel == null)
                throw new ArgumentNullException("documentModel");
            string localPath = await BuildLocalPathAsync(remotePath);
            // Checked after the path is built and before the source stream is opened, so a
            // cancelled call writes nothing.
            cancellationToken.ThrowIfCancellationRequested();
            // The source stream is disposed after the file stream, once the copy has finished or
            // failed.
            using (System.IO.Stream ins = await documentModel.OpenAsync())
            {
                using (System.IO.FileStream fs = OpenWrite(localPath))
                    await ins.CopyToAsync(fs, cancellationToken);
            }
            // Size falls back to 0 and ChangeDateTime to the current local time when no file is
            // found after writing.
            System.IO.FileInfo fileInfo = System.IO.File.Exists(localPath) ? new System.IO.FileInfo(localPath) : null;
            return new AddressDocumentModel()
            {
                DisplayName = SeldenorPath.GetDisplayedName(remotePath),
                Path = remotePath,
                Size = fileInfo == null ? 0L : fileInfo.Length,
                ChangeDateTime = fileInfo == null ? DateTime.Now : fileInfo.LastWriteTime,
                Access = AccessType.Modify,
                Hash = _hashService.GetFileHash(localPath),
                Items = null
            };
        }

        /// <summary>
        /// Same as the stream overload, but the content arrives as a base64 string.
        /// </summary>
        public async Task<AddressDocumentModel> WriteDocumentContentAsync(
          string remotePath,
          string base64,
          CancellationToken cancellationToken = default(CancellationToken))
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            if (base64 == null)
                throw new ArgumentNullException("base64");
            // Decoding happens before any file work, so a malformed string throws FormatException
            // and leaves the cache untouched.
            byte[] bytes = Convert.FromBase64String(base64);
            cancellationToken.ThrowIfCancellationRequested();
            string localPath = await BuildLocalPathAsync(remotePath);
            using (System.IO.Stream remote = new MemoryStream(bytes))
            {
                using (System.IO.FileStream fs = OpenWrite(localPath))
                    await remote.CopyToAsync(fs, cancellationToken);
            }
            System.IO.FileInfo fileInfo = System.IO.File.Exists(localPath) ? new System.IO.FileInfo(localPath) : null;
            return new AddressDocumentModel()
            {
                DisplayName = SeldenorPath.GetDisplayedName(remotePath),
                Path = remotePath,
                Size = fileInfo == null ? 0L : fileInfo.Length,
                ChangeDateTime = fileInfo == null ? DateTime.Now : fileInfo.LastWriteTime,
                Access = AccessType.Modify,
                Hash = _hashService.GetFileHash(localPath),
                Items = null
            };
        }

        /// <summary>
        /// Returns a writable stream: an existing cached file is truncated to zero length on open,
        /// so its previous content is lost even if nothing is written. The caller must dispose the
        /// stream.
        /// </summary>
        public async Task<System.IO.Stream> OpenDocumentAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            string localPath = await BuildLocalPathAsync(remotePath);
            return OpenWrite(localPath);
        }

        /// <summary>
        /// File.Open with only a mode opens for read and write without sharing; an existing file is
        /// emptied with Truncate, otherwise CreateNew makes it.
        /// </summary>
        private FileStream OpenWrite(string localPath) => System.IO.File.Open(localPath, System.IO.File.Exists(localPath) ? FileMode.Truncate : FileMode.CreateNew);

        /// <summary>
        /// Records a content change for a cached document and returns false without touching the
        /// database when no local file exists.
        /// </summary>
        public async Task<bool> MarkAsModifiedOfflineAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            if (!await HasLocalFileAsync(remotePath))
                return false;

            // Captures the row actually saved inside the lambda, so the provider entry below is
            // built from the new or updated record.
            OfflineDocumentItemModel r = null;
            int updateStatus = await _database.RunInSQLiteContextAsync(async (sqlite) =>
            {
                var userId = _database.DatabaseUserId;
                var domain = _database.DatabaseDomain;
                var offline = await sqlite.Table<OfflineDocumentItemModel>().FirstOrDefaultAsync(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.RemotePath == remotePath);
                r = offline;
                if (offline == null)
                {
                    // No row yet: insert a fresh Modified row with no rename.
                    r = new OfflineDocumentItemModel()
                    {
                        SeldenorUserId = userId,
                        SeldenorDomain = domain,
                        RemotePath = remotePath,
                        IsUploaded = false,
                        Status = OfflineDocumentItemStatus.Modified,
                        NewDisplayName = null
                    };
                    return await sqlite.InsertOrReplaceAsync(r);
                }
                else if (offline.IsUploaded)
                {
                    // Already uploaded: reopen as Modified and drop the old rename, since that
                    // rename has already been sent.
                    offline.IsUploaded = false;
                    offline.Status = OfflineDocumentItemStatus.Modified;
                    offline.NewDisplayName = null;
                    return await sqlite.UpdateAsync(offline);
                }
                else if (offline.Status == OfflineDocumentItemStatus.Unmodified)
                {
                    // A pending rename-only row becomes Modified; NewDisplayName is kept so the
                    // rename is still sent with the content.
                    offline.IsUploaded = false;
                    offline.Status = OfflineDocumentItemStatus.Modified;
                    return await sqlite.UpdateAsync(offline);
                }
                else
                {
                    // Any other pending status (Created, Modified, Deleted, Unspecified) keeps its
                    // status, so a document created offline stays Created after further edits.
                    offline.IsUploaded = false;
                    return await sqlite.UpdateAsync(offline);
                }
            }, "MarkAsModifiedOfflineAsync");
            // Success means exactly one row inserted or updated; only then is the provider list
            // refreshed.
            bool isSaved = updateStatus == 1;
            if (isSaved)
                await ModifyOfflineProviderDocumentAsync(r);
            return isSaved;
        }

        /// <summary>
        /// Closes a pending row once the server has it and returns whether the update touched
        /// exactly one row.
        /// </summary>
        public async Task<bool> MarkAsUploadedOfflineAsync(OfflineDocumentItemModel model)
        {
            bool rvalue = (await _database.RunInSQLiteContextAsync(async (sqlite) =>
            {
                // The caller's model object is changed here even if the database update fails.
                model.IsUploaded = true;
                return (await sqlite.UpdateAsync(model)) == 1;
            }, "MarkAsUploadedOfflineAsync"));

            // Runs whatever the update result was: a renamed document's cached file moves to the
            // renamed name, and File.Move throws if a file already exists there.
            if (model.IsRenamed())
            {
                string oldCache = await BuildLocalPathAsync(model.RemotePath);
                string newCache = await BuildLocalPathAsync(model.GetRemotePathRenamed());
                if (System.IO.File.Exists(oldCache))
                    System.IO.File.Move(oldCache, newCache);
            }
            return rvalue;
        }

        /// <summary>
        /// Records a rename for the path; it always returns true because insert and update counts
        /// are not checked.
        /// </summary>
        public async Task<bool> MarkAsRenamedOfflineAsync(string remotePath, string displayName)
        {
            OfflineDocumentItemModel offline = (await _database.RunInSQLiteContextAsync((sqlite) =>
            {
                var userId = _database.DatabaseUserId;
                var domain = _database.DatabaseDomain;
                return sqlite.Table<OfflineDocumentItemModel>().FirstOrDefaultAsync(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.RemotePath == remotePath);
            }, "MarkAsRenamedOfflineAsync"));
            if (offline == null)
            {
                // No row yet: a rename-only entry uses the Unmodified status and carries the new
                // name.
                offline = new OfflineDocumentItemModel()
                {
                    SeldenorUserId = _database.DatabaseUserId,
                    SeldenorDomain = _database.DatabaseDomain,
                    RemotePath = remotePath,
                    IsUploaded = false,
                    Status = OfflineDocumentItemStatus.Unmodified,
                    NewDisplayName = displayName
                };
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.InsertAsync(offline);
                }, "MarkAsRenamedOfflineAsync");
            }
            else if (offline.IsUploaded)
            {
                // An uploaded row is reopened as rename-only, dropping its previous status.
                offline.IsUploaded = false;
                offline.Status = OfflineDocumentItemStatus.Unmodified;
                offline.NewDisplayName = displayName;
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.UpdateAsync(offline);
                }, "MarkAsRenamedOfflineAsync");
            }
            else if (offline.Status == OfflineDocumentItemStatus.Unspecified || offline.Status == OfflineDocumentItemStatus.Modified || offline.Status == OfflineDocumentItemStatus.Unmodified)
            {
                // Pending Unspecified, Modified or Unmodified rows keep their status and only take
                // the new name.
                offline.IsUploaded = false;
                offline.NewDisplayName = displayName;
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.UpdateAsync(offline);
                }, "MarkAsRenamedOfflineAsync");
            }
            // Runs for every branch, including pending Created or Deleted rows, which the branches
            // above leave unchanged.
            await ModifyOfflineProviderDocumentAsync(offline);
            return true;
        }

        /// <summary>
        /// Records an offline deletion, then always removes the cached file and the provider entry,
        /// and returns true.
        /// </summary>
        public async Task<bool> MarkAsDeletedOfflineAsync(string remotePath)
        {
            OfflineDocumentItemModel offline = (await _database.RunInSQLiteContextAsync((sqlite) =>
            {
                var userId = _database.DatabaseUserId;
                var domain = _database.DatabaseDomain;
                return sqlite.Table<OfflineDocumentItemModel>().FirstOrDefaultAsync(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.RemotePath == remotePath);
            }, "MarkAsDeletedOfflineAsync"));
            if (offline == null)
            {
                offline = new OfflineDocumentItemModel()
                {
                    SeldenorUserId = _database.DatabaseUserId,
                    SeldenorDomain = _database.DatabaseDomain,
                    RemotePath = remotePath,
                    IsUploaded = false,
                    Status = OfflineDocumentItemStatus.Deleted,
                    NewDisplayName = null
                };
                // No row yet: insert a Deleted row so the deletion is sent later.
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.InsertAsync(offline);
                }, "MarkAsDeletedOfflineAsync");
            }
            else if (offline.Status == OfflineDocumentItemStatus.Unspecified || (offline.Status == OfflineDocumentItemStatus.Created && offline.IsUploaded == false))
            {
                // A row created offline and never uploaded, or an Unspecified one, is simply
                // removed, so nothing about the document remains to send.
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.DeleteAsync(offline);
                }, "MarkAsDeletedOfflineAsync");
            }
            else if (offline.Status == OfflineDocumentItemStatus.Modified || offline.Status == OfflineDocumentItemStatus.Created)
            {
                offline.Status = OfflineDocumentItemStatus.Deleted;
                offline.NewDisplayName = null;
                offline.IsUploaded = false;
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.UpdateAsync(offline);
                }, "MarkAsDeletedOfflineAsync");
            }
            else if (offline.Status == OfflineDocumentItemStatus.Unmodified)
            {
                offline.Status = OfflineDocumentItemStatus.Deleted;
                offline.NewDisplayName = null;
                offline.IsUploaded = false;
                await _database.RunInSQLiteContextAsync((sqlite) =>
                {
                    return sqlite.UpdateAsync(offline);
                }, "MarkAsDeletedOfflineAsync");
            }
            await DeleteDocumentContentAsync(remotePath);
            await DeleteOfflineProviderDocumentAsync(offline);
            return true;
        }

        /// <summary>
        /// True when the cache file for the remote path exists.
        /// </summary>
        public async Task<bool> HasLocalFileAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            return System.IO.File.Exists(await BuildLocalPathAsync(remotePath));
        }

        /// <summary>
        /// Same check, using the model's Path as the remote path.
        /// </summary>
        public async Task<bool> HasLocalFileAsync(AddressDocumentModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            return System.IO.File.Exists(await BuildLocalPathAsync(model.Path));
        }

        /// <summary>
        /// Same check, using the row's RemotePath.
        /// </summary>
        public async Task<bool> HasLocalFileAsync(OfflineDocumentItemModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            return System.IO.File.Exists(await BuildLocalPathAsync(model.RemotePath));
        }

        /// <summary>
        /// Opens the cached file read-only; File.OpenRead throws FileNotFoundException when it is
        /// missing. The caller owns the stream.
        /// </summary>
        public async Task<System.IO.Stream> ReadLocalFileAsync(OfflineDocumentItemModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            _logger.LogDebug("OpenRead requested: {0}", model.RemotePath);
            return System.IO.File.OpenRead(await BuildLocalPathAsync(model.RemotePath));
        }

        /// <summary>
        /// Describes a pending row from its cached file, taking the display name from the row
        /// itself; size and time fall back to 0 and now when the file is gone.
        /// </summary>
        public async Task<AddressDocumentModel> GetAddressDocumentModelAsync(
          OfflineDocumentItemModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            string localPath = await BuildLocalPathAsync(model.RemotePath);
            System.IO.FileInfo fileInfo = System.IO.File.Exists(localPath) ? new System.IO.FileInfo(localPath) : null;
            return new AddressDocumentModel()
            {
                DisplayName = model.GetDisplayedName(),
                Path = model.RemotePath,
                Size = fileInfo == null ? 0L : fileInfo.Length,
                ChangeDateTime = fileInfo == null ? DateTime.Now : fileInfo.LastWriteTime,
                Access = AccessType.Modify,
                Hash = _hashService.GetFileHash(localPath),
                Items = null
            };
        }

        /// <summary>
        /// Only pending rows match, so an uploaded row yields null here, unlike the Mark* lookups,
        /// which ignore IsUploaded.
        /// </summary>
        public async Task<OfflineDocumentItemModel> GetOfflineDocumentAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            return await _database.RunInSQLiteContextAsync((sqlite) =>
            {
                var userId = _database.DatabaseUserId;
                var domain = _database.DatabaseDomain;
                return sqlite.Table<OfflineDocumentItemModel>().Where(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.IsUploaded == false && next.RemotePath == remotePath).FirstOrDefaultAsync();
            }, "GetOfflineDocumentAsync");
        }

        /// <summary>
        /// Moves the cached file to the name the renamed remote path maps to; no database row
        /// changes, and false means there was nothing to move.
        /// </summary>
        public async Task<bool> MarkLocalFileRenamedAsync(string remotePath, string renamed)
        {
            string oldCache = await BuildLocalPathAsync(remotePath);
            string newCache = await BuildLocalPathAsync(SeldenorPath.GetRemotePathRenamed(remotePath, renamed));
            if (System.IO.File.Exists(oldCache) == false)
                return false;
            System.IO.File.Move(oldCache, newCache);
            return true;
        }

        /// <summary>
        /// Replaces every provider row under a parent path with the given list; a null path comes
        /// back as a faulted task rather than a synchronous throw.
        /// </summary>
        public Task UpdateOfflineProviderDocumentsAsync(string remotePath, IList<OfflineDocumentProviderItemModel> documents)
        {
            if (remotePath == null)
                return Task.FromException(new ArgumentNullException("remotePath"));
            return _database.RunInSQLiteContextAsync(async (sqlite) =>
            {
                var userId = _database.DatabaseUserId;
                var domain = _database.DatabaseDomain;
                // Existing rows are deleted before the inserts, so items missing from the new list
                // disappear from the provider table.
                await sqlite.Table<OfflineDocumentProviderItemModel>().Where(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain && next.ParentPath == remotePath).DeleteAsync();
                foreach (var document in documents)
                {
                    // Stamps the current user and domain onto the caller's objects before saving
                    // them.
                    document.SeldenorUserId = userId;
                    document.SeldenorDomain = domain;
                    await sqlite.InsertOrReplaceAsync(document);
                }
            }, "UpdateOfflineProviderDocumentsAsync");
        }

        /// <summary>
        /// Upserts the provider entry for one offline row; a null model is ignored.
        /// </summary>
        public async Task ModifyOfflineProviderDocumentAsync(OfflineDocumentItemModel model)
        {
            if (model == null)
                return;
            var userId = _database.DatabaseUserId;
            var domain = _database.DatabaseDomain;
            string localPath = await BuildLocalPathAsync(model.RemotePath);
            System.IO.FileInfo info = System.IO.File.Exists(localPath) ? new System.IO.FileInfo(localPath) : null;
            // With a pending rename, the entry takes the renamed path and new name, while
            // ParentPath still comes from the original path.
            bool notRenamed = string.IsNullOrEmpty(model.NewDisplayName);
            var newItem = new OfflineDocumentProviderItemModel()
            {
                SeldenorUserId = userId,
                SeldenorDomain = domain,
                RemotePath = notRenamed ? model.RemotePath : SeldenorPath.GetRemotePathRenamed(model.RemotePath, model.NewDisplayName),
                ParentPath = SeldenorPath.GetParentDirectoryRemotePath(model.RemotePath),
                DisplayName = notRenamed ? model.GetDisplayedName() : model.NewDisplayName,
                Size = info == null ? 0L : info.Length,
                IsDirectory = false
            };
            await _database.RunInSQLiteContextAsync(async (sqlite) =>
            {
                await sqlite.InsertOrReplaceAsync(newItem);
            }, "ModifyOfflineProviderDocumentAsync");
        }

        /// <summary>
        /// Removes the provider entry for an offline row; a null model is ignored.
        /// </summary>
        public async Task DeleteOfflineProviderDocumentAsync(OfflineDocumentItemModel model)
        {
            if (model == null)
                return;
            var userId = _database.DatabaseUserId;
            var domain = _database.DatabaseDomain;
            await _database.RunInSQLiteContextAsync(async sqlite =>
            {
                // Loads every provider row for the account and matches with IsEqualPath in memory;
                // only the first match is deleted.
                var provider = await sqlite.Table<OfflineDocumentProviderItemModel>().Where(next => next.SeldenorUserId == userId && next.SeldenorDomain == domain).ToListAsync();
                var existedItem = provider.FirstOrDefault(next => next.IsEqualPath(model.RemotePath));
                if (existedItem != null)
                {
                    await sqlite.DeleteAsync(existedItem);
                }
            }, "DeleteOfflineProviderDocumentAsync");
        }

        /// <summary>
        /// Returns the cached file's path, or null when the document is not cached.
        /// </summary>
        public async Task<string> GetLocalPathAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            string localPath = await BuildLocalPathAsync(remotePath);
            return System.IO.File.Exists(localPath) ? localPath : null;
        }

        /// <summary>
        /// Builds the cache path from two parts of the remote path, its parent directory and
        /// displayed name, so two remote paths sharing both parts map to the same local file.
        /// </summary>
        private async Task<string> BuildLocalPathAsync(string remotePath)
        {
            if (remotePath == null)
                throw new ArgumentNullException("remotePath");
            return await _localFileStorageAdapter.GetLocalFilePathAsync(LocalStorageDirectory.Downloads, 
                new[] {
                    SeldenorPath.GetParentDirectoryRemotePath(remotePath), 
                    SeldenorPath.GetDisplayedName(remotePath)
                });
        }
    }
}
