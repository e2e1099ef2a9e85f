/*
 * View model for one entry in an address's document list, which can be a directory, an online
 * document or an offline-modified document. Prepare copies the name, model and entry type from an
 * InData built by one of its factory methods, and derives the file extension and offline flag from
 * them. The change date and preview image path are filled in lazily on first read. The preview is
 * downloaded through the documents service behind a semaphore so that only one download runs at a
 * time. Later edits are pushed in through the Notify and SetNewName methods, which reset the
 * cached values so bindings refresh.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Addresses.Documents;

namespace ValriVio.Core.ViewModels.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    public class AddressDocumentViewModel : ViewModelBase<AddressDocumentViewModel.InData>
    {
        private readonly IAddressDocumentsService _documentsService;
        /// <summary>
        /// Allows one preview download at a time; queued calls re-check _imagePath after entering,
        /// so they skip once an earlier download has set it.
        /// </summary>
        private readonly SemaphoreSlim _imageDownloadedSemaphore = new SemaphoreSlim(1);

        private bool _isModifiedOffline;

        private string _name;
        private string _fileExtension;
        private DateTime? _changedDate;
        private string _imagePath;
        
        private bool _isImageLoaded;
        private ICommand _imageLoadedCommand;
        /// <summary>
        /// Replaced for each download; CancelPreviewDownloading cancels whichever download is
        /// current.
        /// </summary>
        private CancellationTokenSource _previewCancellationTokenSource;

        public AddressDocumentModel Model { get; private set; }
        public bool IsModifiedOffline
        {
            get => _isModifiedOffline;
            private set => SetProperty(ref _isModifiedOffline, value);
        }
        public string Name
        {
            get => _name;
            private set => SetProperty(ref _name, value);
        }
        public string FileExtension
        {
            get => _fileExtension;
            private set => SetProperty(ref _fileExtension, value);
        }

        public bool IsDirectory { get; private set; }

        /// <summary>
        /// On first read a file takes the model's change time and a directory takes the current
        /// time; the value is then cached until it is set again.
        /// </summary>
        public DateTime ChangedDate
        {
            get
            {
                if (_changedDate != null) {
                    return _changedDate.Value;
                }
                if (!IsDirectory) {
                    _changedDate = Model.ChangeDateTime;
                }
                else {
                    _changedDate ??= DateTime.Now;
                }
                return _changedDate.Value;
            }
            set => SetProperty(ref _changedDate, value);
        }

        public string ImagePath
        {
            get
            {
                // While the path is null, each read with thumbnail support starts a download and
                // returns null; a failed download leaves it null, so the next read tries again.
                if (_imagePath == null)
                {
                    if (Model != null && Model.HasThumbnailSupport())
                    {
                        DownloadPreviewAsync().DiscardTask();
                    }
                    else
                    {
                        // The empty string marks "no preview" and stops any download from being
                        // attempted for this entry.
                        _imagePath = string.Empty;
                    }
                }
                
                return _imagePath;
            }
            private set => SetProperty(ref _imagePath, value);
        }
        public bool IsImageLoaded
        {
            get => _isImageLoaded;
            private set => SetProperty(ref _isImageLoaded, value);
        }
        
        /// <summary>
        /// Created once on first use; it only ever sets IsImageLoaded to true.
        /// </summary>
        public ICommand ImageLoadedCommand => _imageLoadedCommand ??= new ExtendedMvxCommand(() => IsImageLoaded = true);


        public AddressDocumentViewModel(
            IAddressDocumentsService documentsService, 
            ILocaleAdapter localeAdapter) : base(localeAdapter, null)
        {
            _documentsService = documentsService;
        }

        public void CancelPreviewDownloading()
        {
            _previewCancellationTokenSource?.Cancel();
        }

        private async Task DownloadPreviewAsync()
        {
            await _imageDownloadedSemaphore.WaitAsync();
            
            try
            {
                if (_imagePath == null)
                {
                    // Any earlier download still holding a token is cancelled before a fresh token
                    // source replaces it.
                    _previewCancellationTokenSource?.Cancel();
                    _previewCancellationTokenSource = new CancellationTokenSource();
                    var preview = await _documentsService.DownloadDocumentAsync(Model, _previewCancellationTokenSource.Token);
                    // Only a successful result updates ImagePath, and the change notification
                    // makes bound views read the new path.
                    if (preview.IsOk)
                    {
                        ImagePath = preview.Data;
                    }
                }
            }
            finally
            {
                _imageDownloadedSemaphore.Release();
            }
        }

        public override void Prepare(InData parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }
            
            Name = parameter.DisplayedName;
            Model = parameter.Model;
            // Only the OfflineDocument type marks the entry as modified offline; directories
            // additionally get a null extension.
            IsDirectory = parameter.Type == EntryType.Directory;
            IsModifiedOffline = parameter.Type == EntryType.OfflineDocument;
            InvalidateExtension();
        }

        private void InvalidateExtension()
        {
            if (IsDirectory)
            {
                FileExtension = null;
                return;
            }
            
            // Lower-cased, so "Report.PDF" gives ".pdf"; a name without a dot gives an empty
            // string.
            FileExtension = Path.GetExtension(Name).ToLower();
        }

        /// <summary>
        /// Clearing ImagePath makes the next read download a fresh preview; Model is dereferenced,
        /// so this needs a non-null model.
        /// </summary>
        public void NotifyContentModified()
        {
            ChangedDate = DateTime.Now;
            ImagePath = null;
            Model.Hash = null;
        }

        /// <summary>
        /// Updates the model path only when a model exists, then recomputes the extension from the
        /// new display name.
        /// </summary>
        public void SetNewName(string path, string displayedName)
        {
            ChangedDate = DateTime.Now;
            Name = displayedName;
            if (Model != null)
            {
                Model.Path = path;
            }
            InvalidateExtension();
        }

        public void NotifyOfflineStatusChanged(bool isModifiedOffline)
        {
            IsModifiedOffline = isModifiedOffline;
        }
        
        [Preserve(AllMembers = true)]
        public enum EntryType
        {
            Directory,
            OnlineDocument,
            OfflineDocument
        }
        
        [Preserve(AllMembers = true)]
        public class InData
        {
            public string DisplayedName { get; }
            public AddressDocumentModel Model { get; }
            public EntryType Type { get; }
            
            /// <summary>
            /// Private so every instance comes from a factory below; a null display name is
            /// rejected.
            /// </summary>
            private InData(string displayedName, AddressDocumentModel model, EntryType type)
            {
                DisplayedName = displayedName ?? throw new ArgumentNullException(nameof(displayedName));
                Model = model;
                Type = type;
            }

            public static InData Directory(AddressDocumentModel model)
            {
                return new InData(model.DisplayName, model, EntryType.Directory);
            }
            
            public static InData OnlineFile(AddressDocumentModel model)
            {
                return new InData(model.DisplayName, model, EntryType.OnlineDocument);
            }
            
            /// <summary>
            /// An offline name that is null or empty falls back to the model's display name, so ""
            /// keeps the original name.
            /// </summary>
            public static InData OfflineModifiedFile(AddressDocumentModel model, OfflineDocumentItemModel offline)
            {
                return new InData(string.IsNullOrEmpty(offline.NewDisplayName) ? model.DisplayName : offline.NewDisplayName, model, EntryType.OfflineDocument);
            }
        }
    }
}
