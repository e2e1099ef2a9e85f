/*
 * Lets the user browse, open, create, upload, rename and delete the documents of one container as
 * a folder tree. DocumentsStack holds the opened directories from the top level down to the
 * current one, and Documents holds the listing of that current level. Every listing load goes
 * through TryLoadListingAsync, which passes the stack as the parent path and is serialized by a
 * one-slot semaphore. Files are downloaded first and then routed to an editor, a viewer or an
 * external app; edits, uploads, renames and deletes report success, offline storage or an error,
 * and failures offer a retry loop. Prepare must set Container before any load, because every
 * service call and the name-length check read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Helpers;
using ValriVio.Core.Models.API;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.Base;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Models.Enums;
using ValriVio.Core.Models.Validations.Base;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.Services.Documents;
using ValriVio.Core.ViewModels.Documents;
using Xamarin.Essentials.Interfaces;

namespace ValriVio.Core.ViewModels.Addresses.Documents
{
    /// <summary>
    /// View model behind the document browser page, parameterized by the nested Data class that
    /// carries the title and the container to browse.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class AddressDocumentsBrowserViewModel
        : ViewModelBase<AddressDocumentsBrowserViewModel.Data>
    {
        /// <summary>
        /// Backend access for listings, downloads, uploads, renames, deletes and saving edited
        /// documents; every call passes Container and, where relevant, the directory path.
        /// </summary>
        private readonly IAddressDocumentsService _addressDocumentsService;
        private readonly ISharingAdapter _sharingAdapter;
        private readonly IDocumentPickerAdapter _documentPickerAdapter;
        private readonly IPermissions _permissions;
        private readonly IAppStoreAdapter _appStoreAdapter;
        /// <summary>
        /// Builds blank Word, Excel and text files locally, which are then uploaded like picked
        /// files.
        /// </summary>
        private readonly IDocumentGeneratorService _documentGeneratorService;
        /// <summary>
        /// Created with one slot, so it admits one listing load at a time; a CurrentCount of 0
        /// means a load is running, which ReloadAsync uses to skip overlapping reloads.
        /// </summary>
        private readonly SemaphoreSlim _loadingSemaphore;

        private string _title;
        /// <summary>
        /// Directory whose contents are shown; null while the top level is displayed.
        /// </summary>
        private AddressDocumentViewModel _currentDirectory;
        private ICommand _openDocumentCommand;
        private ICommand _downloadDocumentCommand;
        private ICommand _deleteDocumentCommand;
        private ICommand _renameDocumentCommand;
        private ICommand _goToRootCommand;
        private ICommand _goUpCommand;
        private ICommand _createNewCommand;
        private ICommand _handleDropCommand;
        private bool _isLargeTilesMode;
        private ICommand _switchViewModeCommand;
        /// <summary>
        /// Starts true in the constructor because the stack starts empty and the CollectionChanged
        /// handler only runs after the first change.
        /// </summary>
        private bool _isRootDirectoryOpened;
        private bool _isCurrentDirectoryEmpty;
        private string _error;
        private ICommand _reloadCommand;

        /// <summary>
        /// Set only by Prepare; read by every service call and by ValidateDocumentName through its
        /// PathPrefix.
        /// </summary>
        private DocumentsContainer Container { get; set; }

        public string Title { get => _title; set => SetProperty(ref _title, value); }
        /// <summary>
        /// Items of the currently opened level; replaced as a whole by SetDisplayedDocuments and
        /// adjusted one by one after create, upload and delete.
        /// </summary>
        public ObservableCollection<AddressDocumentViewModel> Documents { get; }
        public AddressDocumentViewModel CurrentDirectory { get => _currentDirectory; set => SetProperty(ref _currentDirectory, value); }
        /// <summary>
        /// Each command is created on first access and then reused; the item-taking commands expect
        /// the tapped AddressDocumentViewModel as their parameter.
        /// </summary>
        public ICommand OpenDocumentCommand => _openDocumentCommand ??= new MvxAsyncCommand<AddressDocumentViewModel>(OpenDocumentInAppAsync);
        public ICommand DownloadDocumentCommand => _downloadDocumentCommand ??= new MvxAsyncCommand<AddressDocumentViewModel>(OpenDocumentInSystemAsync);
        public ICommand DeleteDocumentCommand => _deleteDocumentCommand ??= new MvxAsyncCommand<AddressDocumentViewModel>(DeleteDocumentAsync);
        public ICommand RenameDocumentCommand => _renameDocumentCommand ??= new MvxAsyncCommand<AddressDocumentViewModel>(RenameDocumentAsync);
        public ICommand GoToRootCommand => _goToRootCommand ??= new MvxAsyncCommand(GoToRootAsync);
        public ICommand GoUpCommand => _goUpCommand ??= new MvxAsyncCommand<AddressDocumentViewModel>(GoUpAsync);
        public ICommand CreateNewCommand => _createNewCommand ??= new MvxAsyncCommand(CreateNewAsync);
        /// <summary>
        /// Uploads each dropped local document in turn, each with its own name prompt.
        /// </summary>
        public ICommand HandleDropCommand => _handleDropCommand ??= new MvxAsyncCommand<IEnumerable<ILocalDocumentModel>>(UploadDocumentsAsync);
        public bool IsLargeTilesMode { get => _isLargeTilesMode; set => SetProperty(ref _isLargeTilesMode, value); }

        /// <summary>
        /// Flips between the two tile layouts; only the flag changes here, and the view reacts
        /// through the property notification.
        /// </summary>
        public ICommand SwitchViewModeCommand => _switchViewModeCommand ??= new MvxCommand(() => { IsLargeTilesMode = !IsLargeTilesMode; });
        /// <summary>
        /// Path from the top level to the current directory, first element outermost; an empty
        /// stack means the top level is shown.
        /// </summary>
        public ObservableCollection<AddressDocumentViewModel> DocumentsStack { get; }

        public bool IsRootDirectoryOpened { get => _isRootDirectoryOpened; private set => SetProperty(ref _isRootDirectoryOpened, value); }
        public bool IsCurrentDirectoryEmpty { get => _isCurrentDirectoryEmpty; private set => SetProperty(ref _isCurrentDirectoryEmpty, value); }
        public string Error { get => _error; private set => SetProperty(ref _error, value); }
        public ICommand ReloadCommand => _reloadCommand ??= new ExtendedMvxAsyncCommand(ReloadAsync);

        public AddressDocumentsBrowserViewModel
            (
                ILocaleAdapter localeAdapter,
                IDeviceInfoAdapter deviceInfoAdapter,
                IExtendedUserDialogs dialogs,
                IMvxNavigationService navigationService,
                ILoggerFactory loggerFactory,
                IAddressDocumentsService addressDocumentsService,
                ISharingAdapter sharingAdapter,
                IDocumentPickerAdapter documentPickerAdapter,
                IPermissions permissions,
                IAppStoreAdapter appStoreAdapter,
                IDocumentGeneratorService officeDocumentService
            )
            : base(localeAdapter, deviceInfoAdapter, dialogs, navigationService, loggerFactory)
        {
            _addressDocumentsService = addressDocumentsService;
            _sharingAdapter = sharingAdapter;
            _documentPickerAdapter = documentPickerAdapter;
            _permissions = permissions;
            _appStoreAdapter = appStoreAdapter;
            _documentGeneratorService = officeDocumentService;
            // One initial slot makes the semaphore act as a mutex around the listing request.
            _loadingSemaphore = new SemaphoreSlim(1);
            // Assigned through the field, so no notification is raised; the value already matches
            // the empty stack.
            _isRootDirectoryOpened = true;
            DocumentsStack = new ObservableCollection<AddressDocumentViewModel>();
            // Keeps IsRootDirectoryOpened derived from the stack on every push, pop or clear.
            DocumentsStack.CollectionChanged += (sender, e) => {
                IsRootDirectoryOpened = DocumentsStack.Count == 0;
            };
            Documents = new ObservableCollection<AddressDocumentViewModel>();
            // Recomputed on each change, so during SetDisplayedDocuments it flips to true on Clear
            // and back to false on the first Add of a non-empty listing.
            Documents.CollectionChanged += (sender, e) => {
                IsCurrentDirectoryEmpty = Documents.Count == 0;
            };
        }

        /// <summary>
        /// Copies the navigation parameter; Container must be set here before Initialize triggers
        /// the first load.
        /// </summary>
        public override void Prepare(Data parameter)
        {
            Title = parameter.BrowserTitle;
            Container = parameter.Container;
        }

        /// <summary>
        /// Loads the top level only once: if documents are already shown or an error from an
        /// earlier load is displayed, it returns without loading.
        /// </summary>
        public override Task Initialize()
        {
            if (Documents.Any() || !string.IsNullOrEmpty(Error))
            {
                return Task.CompletedTask;
            }

            return GoToRootAsync();
        }

        /// <summary>
        /// Reloads only when some shown item is flagged as modified offline, so the listing picks
        /// up the state after the sync; a reload already in progress makes ReloadAsync return at
        /// once.
        /// </summary>
        public void OnApiCacheSyncFinished()
        {
            if (Documents.Any(next => next.IsModifiedOffline))
            {
                ReloadCommand.Execute(null);
            }
        }

        /// <summary>
        /// Cancels preview downloads of the outgoing items before clearing, then adds the new items
        /// one by one in the order given.
        /// </summary>
        private void SetDisplayedDocuments(IList<AddressDocumentViewModel> collection)
        {
            foreach (var item in Documents)
            {
                item.CancelPreviewDownloading();
            }

            Documents.Clear();

            foreach (var item in collection)
            {
                Documents.Add(item);
            }
        }

        /// <summary>
        /// Fetches the listing of the directory at the end of parents, or of the top level when
        /// parents is null or empty. It returns null on failure and keeps the current display;
        /// Error is cleared before each attempt and set again only when the response carries an
        /// error.
        /// </summary>
        private async Task<IList<AddressDocumentViewModel>> TryLoadListingAsync(IList<AddressDocumentViewModel> parents = null)
        {
            ApiClientResponse<IList<AddressDocumentViewModel>, string> response;

            try
            {
                // The semaphore is entered inside the try, and the finally releases it and resets
                // IsBusy whether the service call succeeds or throws.
                await _loadingSemaphore.WaitAsync();
                Error = null;
                IsBusy = true;
                response = await _addressDocumentsService.GetAddressDocumentsAsync(Container, parents);
            }
            finally
            {
                _loadingSemaphore.Release();
                IsBusy = false;
            }

            if (response.IsOk)
            {
                return response.Data;
            }

            // A response that is neither OK nor has an error returns null with Error left cleared,
            // so nothing is shown to the user.
            if (response.HasError)
            {
                Error = string.Format(Resources["AddressesDocumentsPageErrorCannotLoadDocuments"], response.Error);
            }

            return null;
        }

        /// <summary>
        /// Re-fetches the current directory by passing the live stack as the parent path; it
        /// returns at once while another load holds the semaphore instead of queuing behind it.
        /// </summary>
        private async Task ReloadAsync()
        {
            if (_loadingSemaphore.CurrentCount == 0)
            {
                return;
            }

            var newConatainer = await TryLoadListingAsync(DocumentsStack);

            // On failure the old listing stays shown and Error carries the message.
            if(newConatainer != null)
            {
                SetDisplayedDocuments(newConatainer);
            }
        }

        /// <summary>
        /// Returns to the top level; the stack and CurrentDirectory are cleared only after a
        /// successful load, so a failed load leaves the user where they were.
        /// </summary>
        private async Task GoToRootAsync()
        {
            var newConatainer = await TryLoadListingAsync();

            if (newConatainer != null)
            {
                SetDisplayedDocuments(newConatainer);
                DocumentsStack.Clear();
                CurrentDirectory = null;
            }
        }

        /// <summary>
        /// Jumps back to a directory already on the stack, such as a breadcrumb entry, dropping
        /// every directory opened after it. An item not on the stack throws ArgumentException.
        /// </summary>
        private async Task GoUpAsync(AddressDocumentViewModel item)
        {
            var idx = DocumentsStack.IndexOf(item);

            if (idx == -1)
            {
                throw new ArgumentException("Cannot go up; item does not exist in the documents stack");
            }

            // Path up to and including the target. With stack [A, B, C] and item B, idx is 1 and
            // parents is [A, B], so B's contents are loaded.
            var parents = DocumentsStack.Take(idx + 1).ToList();
            var newConatainer = await TryLoadListingAsync(parents);

            if (newConatainer != null)
            {
                var toRemove = new List<AddressDocumentViewModel>();

                // Walks from the deepest entry toward the target, collecting entries to drop; for
                // [A, B, C] and B, C is collected, B matches and becomes current, and the loop
                // stops.
                foreach (var directory in DocumentsStack.Reverse())
                {
                    if (directory == item)
                    {
                        CurrentDirectory = directory;
                        SetDisplayedDocuments(newConatainer);
                        break;
                    }
                    else
                    {
                        toRemove.Add(directory);
                    }
                }

                // Removal happens after the loop, so the stack is not changed while it is being
                // enumerated; afterwards the stack is [A, B].
                foreach (var directory in toRemove)
                {
                    DocumentsStack.Remove(directory);
                }
            }
        }

        /// <summary>
        /// Stops the item's preview download before it leaves the displayed list.
        /// </summary>
        private void RemoveDocumentFromCurrentLevel(AddressDocumentViewModel item)
        {
            item.CancelPreviewDownloading();
            Documents.Remove(item);
        }

        /// <summary>
        /// Appends at the end of the current level; the list is not re-sorted.
        /// </summary>
        private void AddDocumentToCurrentLevel(AddressDocumentViewModel item)
        {
            Documents.Add(item);
        }

        /// <summary>
        /// Downloads a file and hands the local copy to the platform via the downloads folder;
        /// directories are rejected with InvalidOperationException.
        /// </summary>
        private async Task OpenDocumentInSystemAsync(AddressDocumentViewModel item)
        {
            if (item.IsDirectory)
            {
                throw new InvalidOperationException("Directories cannot be opened via system viewer");
            }

            var cts = new CancellationTokenSource();

            ApiClientResponse<string, string> downloadResponse;

            // The loading dialog's cancel button cancels the token given to the download, and
            // disposing the dialog closes it whatever the outcome.
            using (Dialogs.Loading(string.Format(Resources["AddressesPageDialogLoadingDocument"], item.Name), () => cts.Cancel(), Resources["AddressesDocumentsPageDialogButtonCancel"]))
            {
                downloadResponse = await _addressDocumentsService.DownloadDocumentAsync(item.Model, cts.Token);
            }

            // A response with neither data nor an error, for example after cancelling, ends
            // silently.
            if (downloadResponse.HasData)
            {
                await _sharingAdapter.CopyFileToDownloadsAndOpenAsync(downloadResponse.Data, item.Name);
            }
            else if (downloadResponse.HasError)
            {
                ShowError(string.Format(Resources["AddressesDocumentsPageErrorCannotDownload"], item.Name, downloadResponse.Error));
            }
        }

        /// <summary>
        /// For a directory, loads its contents and only then pushes it onto the stack, so a failed
        /// load leaves the stack and display as they were. For a file, downloads it and picks a
        /// viewer by type; the first matching check wins, so an image never reaches the PDF or
        /// generic branch.
        /// </summary>
        private async Task OpenDocumentInAppAsync(AddressDocumentViewModel item)
        {
            if (item.IsDirectory)
            {
                // Append with ToList builds a new path list; DocumentsStack itself is not changed
                // until the load has succeeded.
                var newContainer = await TryLoadListingAsync(DocumentsStack.Append(item).ToList());

                if (newContainer != null)
                {
                    CurrentDirectory = item;
                    DocumentsStack.Add(item);
                    SetDisplayedDocuments(newContainer);
                }

                return;
            }

            var cts = new CancellationTokenSource();
            ApiClientResponse<string, string> downloadResponse;

            using (Dialogs.Loading(
                string.Format(Resources["AddressesPageDialogLoadingDocument"], item.Name),
                () => cts.Cancel(),
                Resources["AddressesDocumentsPageDialogButtonCancel"]
            ))
            {
                downloadResponse = await _addressDocumentsService.DownloadDocumentAsync(item.Model, cts.Token);
            }

            // Data holds the local path of the downloaded file, which each viewer receives.
            if (downloadResponse.HasData)
            {
                if (item.Model.IsImage())
                {
                    await OpenEditorAsync(item, downloadResponse.Data);
                }
                else if (item.Model.IsPdf())
                {
                    await OpenPdfViewerAsync(item, downloadResponse.Data);
                }
                else if (item.Model.IsOutlookMsg() || item.Model.IsEml())
                {
                    await OpenEmailFileAsync(item, downloadResponse.Data);
                }
                else
                {
                    await OpenViewerAsync(item, downloadResponse.Data);
                }
            }
            else if (downloadResponse.HasError)
            {
                ShowError(string.Format(Resources["AddressesDocumentsPageErrorCannotDownload"], item.Name, downloadResponse.Error));
            }
        }

        /// <summary>
        /// The drawing screen gets the local image path and returns whether it was edited; only
        /// then is the file saved back through UpdateDocumentAsync.
        /// </summary>
        private async Task OpenEditorAsync(AddressDocumentViewModel item, string path)
        {
            var hadEdits = await NavigateAsync<Drawing.DrawingViewModel, string, ValueWrapper<bool>>(path);

            if (hadEdits)
            {
                await UpdateDocumentAsync(item);
            }
        }

        /// <summary>
        /// Same pattern as the image editor: an edited PDF is uploaded again through
        /// UpdateDocumentAsync.
        /// </summary>
        private async Task OpenPdfViewerAsync(AddressDocumentViewModel item, string path)
        {
            var hadEdits = await NavigateAsync<SyncfusionPdfViewModel, SyncfusionPdfViewModel.Data, ValueWrapper<bool>>(new SyncfusionPdfViewModel.Data(item.Name, path));

            if (hadEdits)
            {
                await UpdateDocumentAsync(item);
            }
        }

        /// <summary>
        /// Email files are only previewed; nothing is saved afterwards.
        /// </summary>
        private Task OpenEmailFileAsync(AddressDocumentViewModel item, string path)
        {
            return NavigateAsync<EmailPreviewerViewModel, EmailPreviewerViewModel.Data>
            (
                new EmailPreviewerViewModel.Data(item.Name, path)
            );
        }

        /// <summary>
        /// On Android every remaining file goes to the sharing adapter. Elsewhere Word or Excel
        /// files go out only when that app is installed, and everything else opens in the in-app
        /// previewer; for example a .docx on iOS without Word lands in FilePreviewerViewModel.
        /// </summary>
        private async Task OpenViewerAsync(AddressDocumentViewModel item, string path)
        {
            if (DeviceInfoAdapter.OSInfo.Type == Models.Device.OSType.Android)
            {
                await _sharingAdapter.OpenAddressDocumentAsync(item.Model, path);
                return;
            }
            else if(item.Model.IsWord() && _appStoreAdapter.HasWordInstalled())
            {
                await _sharingAdapter.OpenAddressDocumentAsync(item.Model, path);
                return;
            }
            else if(item.Model.IsExcel() && _appStoreAdapter.HasExcelInstalled())
            {
                await _sharingAdapter.OpenAddressDocumentAsync(item.Model, path);
                return;
            }

            await NavigateAsync<FilePreviewerViewModel, FilePreviewerViewModel.Data>
            (
                new FilePreviewerViewModel.Data(item.Name, path)
            );
        }

        /// <summary>
        /// Uploads an edited document and repeats the upload as long as the user picks retry after
        /// a Failed result. Success and StoredOffline both mark the item's content as modified and
        /// set its offline flag to false or true; a result matching no case ends the loop without
        /// touching the item.
        /// </summary>
        private async Task UpdateDocumentAsync(AddressDocumentViewModel item)
        {
            bool retry;

            do
            {
                retry = false;

                var updateResult = await SaveDocument();

                switch (updateResult.Data)
                {
                    case SaveDocumentResult.Success:
                        {
                            item.NotifyContentModified();
                            item.NotifyOfflineStatusChanged(false);
                            break;
                        }

                    case SaveDocumentResult.StoredOffline:
                        {
                            Dialogs.Toast(Resources["AddressesDocumentsPageToastSavedModificationsOffline"]);
                            item.NotifyContentModified();
                            item.NotifyOfflineStatusChanged(true);
                            break;
                        }

                    case SaveDocumentResult.Failed:
                        {
                            // The detailed message includes the service error text when there is
                            // one; otherwise a generic message is shown.
                            retry = await Dialogs.ConfirmAsync(new ConfirmConfig
                            {
                                Title = Resources["AddressesDocumentsPageDialogDocumentUploadFailedTitle"],
                                Message = updateResult.HasError ? string.Format(Resources["AddressesDocumentsPageDialogDocumentUploadFailedMessageDetailed"], updateResult.Error) : Resources["AddressesDocumentsPageDialogDocumentUploadFailedMessage"],
                                OkText = Resources["AddressesDocumentsPageDialogDocumentUploadFailedButtonRetry"],
                                CancelText = Resources["AddressesDocumentsPageDialogDocumentUploadFailedButtonCancel"]
                            });

                            break;
                        }
                }
            }
            while (retry);


            // Runs one save attempt with a fresh token source each time, so cancelling one attempt
            // does not cancel a later retry; the dialog text differs for images and other
            // documents.
            async Task<ApiClientResponse<SaveDocumentResult, string>> SaveDocument()
            {
                var message = item.Model.IsImage()
                    ? Resources["AddressesPageDialogSavingImage"]
                    : Resources["AddressesPageDialogSavingDocument"];

                var cts = new CancellationTokenSource();

                using (Dialogs.Loading(message, () => cts.Cancel(), Resources["AddressesDocumentsPageDialogButtonCancel"]))
                {
                    return await _addressDocumentsService.UpdateExistingDocument(item.Model, cts.Token);
                }
            }
        }

        /// <summary>
        /// The action sheet returns the chosen label text, which is matched against the same
        /// resource strings to pick the action; cancel or any unmatched text does nothing.
        /// </summary>
        private async Task CreateNewAsync()
        {
            var options = new string[]
            {
                Resources["AddressesDocumentsPageDialogCreateNewButtonNewFolder"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonUploadFile"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonUploadImage"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonSelectMultipleImages"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonTakePhoto"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonNewExcel"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonNewWorld"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonNewTextFile"],
            };

            var answer = await Dialogs.ActionSheetAsync(
                Resources["AddressesDocumentsPageDialogCreateNewTitle"],
                Resources["AddressesDocumentsPageDialogCreateNewButtonCancel"],
                null,
                null,
                options
            );

            // The first matching label wins, so the dispatch depends on all option labels having
            // distinct texts.
            if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonNewFolder"])
            {
                await CreateNewFolderAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonUploadFile"])
            {
                await UploadFileAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonUploadImage"])
            {
                await UploadImageAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonTakePhoto"])
            {
                await TakePhotoAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonSelectMultipleImages"])
            {
                await UploadImagesAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonNewExcel"])
            {
                await CreateNewExcelDocumentAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonNewWorld"])
            {
                await CreateNewWordDocumentAsync();
            }
            else if (answer == Resources["AddressesDocumentsPageDialogCreateNewButtonNewTextFile"])
            {
                await CreateNewTextDocumentAsync();
            }
        }

        /// <summary>
        /// Asks for a folder name until it passes ValidateDocumentName or the user cancels, then
        /// creates the folder inside the directory path given by DocumentsStack.
        /// </summary>
        private async Task CreateNewFolderAsync()
        {
            string directoryName = null;

            while (directoryName == null)
            {
                var answer = await Dialogs.PromptAsync(new PromptConfig
                {
                    Message = Resources["AddressesDocumentsPageDialogNewFolderMessage"],
                    Title = Resources["AddressesDocumentsPageDialogNewFolderTitle"],
                    OkText = Resources["AddressesDocumentsPageDialogNewFolderButtonSave"],
                    CancelText = Resources["AddressesDocumentsPageDialogNewFolderButtonCancel"],
                    Placeholder = Resources["AddressesDocumentsPageDialogNewFolderPlaceholder"]
                });

                if (!answer.Ok)
                {
                    return;
                }

                var message = ValidateDocumentName(answer.Text);

                // An invalid name shows the failed rule's message and prompts again with an empty
                // field.
                if (message != null)
                {
                    await Dialogs.AlertAsync(new AlertConfig
                    {
                        Title = Resources["AddressDocumentsPageErrorInvalidName"],
                        Message = string.Format(Resources["AddressDocumentsPageErrorInvalidDirectoryName"], answer.Text, message),
                        OkText = Resources["AddressDocumentsPageErrorInvalidNameOK"]
                    });
                }
                else
                {
                    directoryName = answer.Text;
                }
            }

            var cts = new CancellationTokenSource();

            ApiClientResponse<AddressDocumentViewModel, string> newDirectory;

            using (Dialogs.Loading(Resources["AddressesDocumentsPageDialogWorking"], () => cts.Cancel(), Resources["AddressesDocumentsPageDialogButtonCancel"]))
            {
                newDirectory = await _addressDocumentsService.CreateNewDirectoryAsync(Container, directoryName, DocumentsStack, cts.Token);
            }

            // On success the new folder is appended to the current level and a four-second toast
            // is shown.
            if (newDirectory.IsOk)
            {
                AddDocumentToCurrentLevel(newDirectory.Data);
                Dialogs.Toast(new ToastConfig(Resources["AddressesDocumentsPageNewFolderWarningMessage"])
                {
                    Duration = TimeSpan.FromSeconds(4)
                });
            }
            else if (newDirectory.HasError)
            {
                ShowError(string.Format(Resources["AddressesDocumentsPageErrorCannotCreateDirectory"], newDirectory.Error));
            }
        }

        /// <summary>
        /// Navigation parameter passed to Prepare: the page title and the container whose documents
        /// are browsed.
        /// </summary>
        [MvvmCross.Preserve(AllMembers = true)]
        public class Data
        {
            public string BrowserTitle { get; set; }
            public DocumentsContainer Container { get; set; }
        }

        /// <summary>
        /// A null pick means the picker was dismissed. On Android there is a 250 ms pause before
        /// the upload's name prompt is shown.
        /// </summary>
        private async Task UploadFileAsync()
        {
            var picked = await _documentPickerAdapter.PickDocumentAsync();

            if (picked == null)
            {
                return;
            }

            if (OSType == Models.Device.OSType.Android)
            {
                await Task.Delay(250);
            }

            await UploadDocumentAsync(picked);
        }

        /// <summary>
        /// Same flow as UploadFileAsync but with the image picker.
        /// </summary>
        private async Task UploadImageAsync()
        {
            var picked = await _documentPickerAdapter.PickImageAsync();

            if (picked == null)
            {
                return;
            }

            if (OSType == Models.Device.OSType.Android)
            {
                await Task.Delay(250);
            }

            await UploadDocumentAsync(picked);
        }

        /// <summary>
        /// Multi-select pick; null or an empty selection ends here, otherwise the files go through
        /// the batch rename screen instead of one prompt each.
        /// </summary>
        private async Task UploadImagesAsync()
        {
            var picked = await _documentPickerAdapter.PickDocumentsAsync();

            if (picked == null || !picked.Any())
            {
                return;
            }

            if (OSType == Models.Device.OSType.Android)
            {
                await Task.Delay(250);
            }

            await UploadImageDocumentsAsync(picked);
        }

        /// <summary>
        /// Camera permission is requested first; if it is refused an error is shown and the camera
        /// is never opened.
        /// </summary>
        private async Task TakePhotoAsync()
        {
            if (!await _permissions.RequestCameraPermissionAsync(DeviceInfoAdapter))
            {
                ShowError(Resources["AddressesDocumentsPageErrorNoCameraPermission"]);

                return;
            }

            var picked = await _documentPickerAdapter.TakePhotoAsync();

            if (picked == null)
            {
                return;
            }

            if (OSType == Models.Device.OSType.Android)
            {
                await Task.Delay(250);
            }

            await UploadDocumentAsync(picked);
        }

        /// <summary>
        /// If Word is missing the user is offered the store; choosing the store aborts, while
        /// declining continues the creation anyway. The validated name is used to generate the
        /// file, which is uploaded under that name without a second prompt and opened in the app on
        /// success.
        /// </summary>
        private async Task CreateNewWordDocumentAsync()
        {
            if (!_appStoreAdapter.HasWordInstalled())
            {
                var needInstall = await AskToInstallAppAsync(StoreApp.Word);

                if (needInstall)
                {
                    return;
                }
            }

            var documentNameAnswer = await ShowDocumentNamePromtAsync
            (
                new PromptConfig()
                {
                    Title = Resources["AddressesDocumentsPageDialogNewWordDocumentTitle"],
                    Message = Resources["AddressesDocumentsPageDialogNewDocumentMessage"],
                    OkText = Resources["AddressesDocumentsPageDialogNewDocumentButtonSave"],
                    CancelText = Resources["AddressesDocumentsPageDialogNewDocumentButtonCancel"],
                    Placeholder = Resources["AddressesDocumentsPageDialogNewDocumentPlaceholder"],
                }
            );

            if (!documentNameAnswer.Ok)
            {
                return;
            }

            var newDocument = await _documentGeneratorService.GenerateNewWordDocumentAsync(documentNameAnswer.Text);

            if (newDocument.IsOk)
            {
                // Passing the name makes UploadDocumentAsync skip its own prompt.
                var uploadResult = await UploadDocumentAsync(newDocument.Data, documentNameAnswer.Text);

                if (uploadResult.HasData)
                {
                    await OpenDocumentInAppAsync(uploadResult.Data);
                }
            }
            else if(newDocument.HasError)
            {
                ShowError(string.Format(Resources["AddressesDocumentsPageErrorCannotCreateDocument"], documentNameAnswer.Text, newDocument.Error));
            }
        }

        /// <summary>
        /// Same flow as the Word variant, checking for Excel and generating an Excel file.
        /// </summary>
        private async Task CreateNewExcelDocumentAsync()
        {
            if (!_appStoreAdapter.HasExcelInstalled())
            {
                var needInstall = await AskToInstallAppAsync(StoreApp.Excel);

                if(needInstall)
                {
                    return;
                }
            }

            var documentNameAnswer = await ShowDocumentNamePromtAsync
            (
                new PromptConfig()
                {
                    Title = Resources["AddressesDocumentsPageDialogNewExcelDocumentTitle"],
                    Message = Resources["AddressesDocumentsPageDialogNewDocumentMessage"],
                    OkText = Resources["AddressesDocumentsPageDialogNewDocumentButtonSave"],
                    CancelText = Resources["AddressesDocumentsPageDialogNewDocumentButtonCancel"],
                    Placeholder = Resources["AddressesDocumentsPageDialogNewDocumentPlaceholder"],
                }
            );

            if (!documentNameAnswer.Ok)
            {
                return;
            }

            var newDocument = await _documentGeneratorService.GenerateNewExcelDocumentAsync(documentNameAnswer.Text);

            if (newDocument.IsOk)
            {
                var uploadResult = await UploadDocumentAsync(newDocument.Data, documentNameAnswer.Text);

                if (uploadResult.HasData)
                {
                    await OpenDocumentInAppAsync(uploadResult.Data);
                }
            }
            else if (newDocument.HasError)
            {
                ShowError(string.Format(Resources["AddressesDocumentsPageErrorCannotCreateDocument"], documentNameAnswer.Text, newDocument.Error));
            }
        }

        /// <summary>
        /// Same flow as the Office variants but without an app-installed check.
        /// </summary>
        private async Task CreateNewTextDocumentAsync()
        {
            var documentNameAnswer = await ShowDocumentNamePromtAsync
            (
                new PromptConfig()
                {
                    Title = Resources["AddressesDocumentsPageDialogNewTextDocumentTitle"],
                    Message = Resources["AddressesDocumentsPageDialogNewDocumentMessage"],
                    OkText = Resources["AddressesDocumentsPageDialogNewDocumentButtonSave"],
                    CancelText = Resources["AddressesDocumentsPageDialogNewDocumentButtonCancel"],
                    Placeholder = Resources["AddressesDocumentsPageDialogNewDocumentPlaceholder"],
                }
            );

            if (!documentNameAnswer.Ok)
            {
                return;
            }

            var newDocument = await _documentGeneratorService.GenerateNewTextDocumentAsync(documentNameAnswer.Text);

            if (newDocument.IsOk)
            {
                var uploadResult = await UploadDocumentAsync(newDocument.Data, documentNameAnswer.Text);

                if (uploadResult.HasData)
                {
                    await OpenDocumentInAppAsync(uploadResult.Data);
                }
            }
            else if (newDocument.HasError)
            {
                ShowError(string.Format(Resources["AddressesDocumentsPageErrorCannotCreateDocument"], documentNameAnswer.Text, newDocument.Error));
            }
        }

        /// <summary>
        /// Uploads one after another, each with its own name prompt; results, including cancels and
        /// failures, are not collected.
        /// </summary>
        private async Task UploadDocumentsAsync(IEnumerable<ILocalDocumentModel> documents)
        {
            foreach (var next in documents)
            {
                await UploadDocumentAsync(next);
            }
        }

        /// <summary>
        /// The batch rename screen returns the new name for each picked document, or null when
        /// cancelled; each file is then uploaded under its chosen name.
        /// </summary>
        private async Task UploadImageDocumentsAsync(IEnumerable<ILocalDocumentModel> documents)
        {
            var newNames = await NavigateAsync<DocumentBatchRenameViewModel, IEnumerable<ILocalDocumentModel>, ObservableCollection<DocumentBatchRenameViewModel.ItemViewModel>>(documents);
            
            // cancelled - abort
            if(newNames == null)
            {
                return;
            }

            foreach (var next in newNames)
            {
                // A name is passed, so no per-file prompt appears; an empty name makes
                // UploadDocumentAsync keep the picked file's own name.
                await UploadDocumentAsync(next.DocumentModel, next.FileName.Value);
            }
        }

        /// <summary>
        /// Uploads one local file into the current directory and appends the result to the current
        /// level. The return value has Data on success; a cancelled prompt returns a response with
        /// null data and null error.
        /// </summary>
        private async Task<ApiClientResponse<AddressDocumentViewModel, string>> UploadDocumentAsync(ILocalDocumentModel documentModel, string documentName = null)
        {
            ApiClientResponse<AddressDocumentViewModel, string> newFile;
            bool retry;

            do
            {
                retry = false;

                // Only asks when no name was passed in; names passed in skip the prompt and its
                // validation here. The name chosen is kept in documentName, so a retry re-uploads
                // without asking again.
                if (documentName == null)
                {
                    var originalFileName = documentName ?? documentModel.Name;
                    // The prompt is prefilled with the file's name without extension: "scan.pdf"
                    // becomes "scan"; a null name gives an empty prefill.
                    originalFileName = originalFileName != null ? Path.GetFileNameWithoutExtension(originalFileName) : null;

                    var documentNameAnswer = await ShowDocumentNamePromtAsync
                    (
                        new PromptConfig()
                        {
                            Title = Resources["AddressesDocumentsPageDialogRenameTitle"],
                            Message = Resources["AddressesDocumentsPageDialogRenameMessage"],
                            OkText = Resources["AddressesDocumentsPageDialogRenameButtonUpload"],
                            CancelText = Resources["AddressesDocumentsPageDialogRenameButtonCancel"],
                            Placeholder = Resources["AddressesDocumentsPageDialogRenamePlaceholder"],
                            Text = originalFileName
                        }
                    );

                    if (!documentNameAnswer.Ok)
                    {
                        return new ApiClientResponse<AddressDocumentViewModel, string>(null, null);
                    }

                    documentName = documentNameAnswer.Text;
                }

                // The original extension is always kept: documentName "Report" and file "scan.pdf"
                // give "Report.pdf"; an empty documentName keeps "scan.pdf".
                var newFileName = string.IsNullOrEmpty(documentName) ? documentModel.Name : documentName + Path.GetExtension(documentModel.Name);
                var cts = new CancellationTokenSource();

                using (Dialogs.Loading(Resources["AddressesDocumentsPageDialogWorking"], () => cts.Cancel(), Resources["AddressesDocumentsPageDialogButtonCancel"]))
                {
                    newFile = await _addressDocumentsService.CreateNewDocumentAsync(Container, documentModel, newFileName, DocumentsStack, cts.Token);
                }

                if (newFile.HasData)
                {
                    AddDocumentToCurrentLevel(newFile.Data);

                    // A file stored only locally is still shown and the user is told it was saved
                    // offline.
                    if (newFile.Data.IsModifiedOffline)
                    {
                        Dialogs.Toast(Resources["AddressesDocumentsPageToastSavedNewDocumentOffline"]);
                    }
                }
                else if (newFile.HasError)
                {
                    // Retry repeats the upload with the same name and a new token source;
                    // cancelling leaves newFile holding the error response, which is returned.
                    retry = await Dialogs.ConfirmAsync(
                        string.Format(Resources["AddressesDocumentsPageDialogUploadErrorMessage"], newFile.Error),
                        Resources["AddressesDocumentsPageDialogUploadErrorTitle"],
                        Resources["AddressesDocumentsPageDialogUploadErrorButtonTryAgain"],
                        Resources["AddressesDocumentsPageDialogUploadErrorButtonCancel"]
                    );
                }
            }
            while (retry);

            return newFile;
        }

        /// <summary>
        /// Deletes after a confirmation whose title distinguishes folders from files. Success and
        /// StoredOffline both remove the item from the current level; an error offers a retry, and
        /// a response with no matching result and no error ends silently.
        /// </summary>
        private async Task DeleteDocumentAsync(AddressDocumentViewModel item)
        {
            var answer = await Dialogs.ConfirmAsync(
                string.Format(Resources["AddressesDocumentsPageDialogDeleteMessage"], item.Name),
                Resources[item.IsDirectory ? "AddressesDocumentsPageDialogDeleteTitleDirectory" : "AddressesDocumentsPageDialogDeleteTitleFile"],
                Resources["AddressesDocumentsPageDialogDeleteButtonDelete"],
                Resources["AddressesDocumentsPageDialogDeleteButtonCancel"]
            );

            if (!answer)
            {
                return;
            }

            bool retry;

            do
            {
                retry = false;

                var cts = new CancellationTokenSource();

                ApiClientResponse<SaveDocumentResult, string> deleteResult;

                using (Dialogs.Loading(Resources["AddressesDocumentsPageDialogWorking"], () => cts.Cancel(), Resources["AddressesDocumentsPageDialogButtonCancel"]))
                {
                    deleteResult = await _addressDocumentsService.DeleteAsync(item, cts.Token);
                }

                // Data is checked before HasError, so a response that has a Success or
                // StoredOffline result counts as deleted even if it also carries an error.
                if (deleteResult.Data == SaveDocumentResult.Success)
                {
                    RemoveDocumentFromCurrentLevel(item);
                }
                else if (deleteResult.Data == SaveDocumentResult.StoredOffline)
                {
                    ShowMessage(Resources["AddressesDocumentsPageToastDeletedOffline"]);
                    RemoveDocumentFromCurrentLevel(item);
                }
                else if (deleteResult.HasError)
                {
                    retry = await Dialogs.ConfirmAsync(
                        string.Format(Resources["AddressesDocumentsPageDialogDeleteErrorMessage"], deleteResult.Error),
                        Resources["AddressesDocumentsPageDialogDeleteErrorTitle"],
                        Resources["AddressesDocumentsPageDialogDeleteErrorButtonTryAgain"],
                        Resources["AddressesDocumentsPageDialogUDeleteErrorButtonCancel"]
                    );
                }
            }
            while (retry);
        }

        /// <summary>
        /// Asks for a new name prefilled with the current name without extension, validates it
        /// against the current level, then renames while keeping the original extension.
        /// </summary>
        private async Task RenameDocumentAsync(AddressDocumentViewModel item)
        {
            string name = null;

            while (name == null)
            {
                PromptResult answer = await Dialogs.PromptAsync(new PromptConfig
                {
                    Message = Resources["AddressesDocumentsPageDialogRenameMessage"],
                    Title = item.Name,
                    OkText = Resources["AddressesDocumentsPageDialogRenameButtonSave"],
                    CancelText = Resources["AddressesDocumentsPageDialogRenameButtonCancel"],
                    Placeholder = Resources["AddressesDocumentsPageDialogRenamePlaceholder"],
                    Text = Path.GetFileNameWithoutExtension(item.Name)
                });

                if (!answer.Ok)
                {
                    return;
                }

                var message = ValidateDocumentName(answer.Text);

                if (message != null)
                {
                    await Dialogs.AlertAsync(new AlertConfig
                    {
                        Title = Resources["AddressDocumentsPageErrorInvalidName"],
                        Message = string.Format(Resources["AddressDocumentsPageErrorInvalidDocumentName"], answer.Text, message),
                        OkText = Resources["AddressDocumentsPageErrorInvalidNameOK"]
                    });
                }
                else
                {
                    name = answer.Text;
                }
            }

            bool retry;

            do
            {
                retry = false;

                var cts = new CancellationTokenSource();
                ApiClientResponse<SaveDocumentResult, string> renameResult;

                using (Dialogs.Loading(Resources["AddressesDocumentsPageDialogWorking"], () => cts.Cancel(), Resources["AddressesDocumentsPageDialogButtonCancel"]))
                {
                    // The extension comes from the old name: item "plan.xlsx" and input "budget"
                    // give "budget.xlsx".
                    renameResult = await _addressDocumentsService.RenameAsync(item, name + Path.GetExtension(item.Name), cts.Token);
                }

                // Only the offline and error outcomes act here; StoredOffline marks the item as
                // offline and tells the user.
                if (renameResult.Data == SaveDocumentResult.Success)
                {
                }
                else if (renameResult.Data == SaveDocumentResult.StoredOffline)
                {
                    ShowMessage(Resources["AddressesDocumentsPageToastRenamedOffline"]);
                    item.NotifyOfflineStatusChanged(true);
                }
                else if (renameResult.HasError)
                {
                    retry = await Dialogs.ConfirmAsync(
                        string.Format(Resources["AddressesDocumentsPageDialogRenameErrorMessage"], renameResult.Error),
                        Resources["AddressesDocumentsPageDialogRenameErrorTitle"],
                        Resources["AddressesDocumentsPageDialogRenameErrorButtonTryAgain"],
                        Resources["AddressesDocumentsPageDialogUDRenameErrorButtonCancel"]
                    );
                }
            }
            while (retry);
        }

        /// <summary>
        /// Checks a name without extension against the rules in order and returns the first failing
        /// rule's message, or null when all pass. The list is rebuilt on each call, so it reflects
        /// the current level and directory depth.
        /// </summary>
        private string ValidateDocumentName(string fileName)
        {
            var rules = new List<IValidationRule<string>>
            {
                new DocumentNameNotEmptyRule(Resources),
            };

            // The uniqueness rule receives the current level's names without extensions, with the
            // candidate appended to that list.
            rules.Add(new DocumentUniqueFileNameRule(Documents.Select(x => Path.GetFileNameWithoutExtension(x.Name)).Append(fileName).ToList(), Resources));
            rules.Add(new NtfsReservedCharactersFileNameRule(Resources));
            rules.Add(new NtfsReservedNamesFileNameRule(Resources));
            // The length limit shrinks with depth: with a 20-character PathPrefix, a stack
            // ["Site", "Plans"] and the name "report", it is 266 − 20 − 5 − 6 − 0 = 235. A typed
            // dot adds an extension length, so "notes.v2" subtracts 3 more.
            rules.Add(new DocumentFileNameLengthRule(266 - Container.PathPrefix.Length - DocumentsStack.Sum(x => x.Name.Length + 1) - Path.GetExtension(fileName).Length, Resources));
            
            foreach (var rule in rules)
            {
                if (!rule.Check(fileName))
                {
                    return rule.ValidationMessage;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows the given prompt until the input passes ValidateDocumentName or is cancelled. A
        /// cancelled result is returned as is, so callers must check Ok; each new attempt is
        /// prefilled with the original Text, not with the rejected input.
        /// </summary>
        private async Task<PromptResult> ShowDocumentNamePromtAsync(PromptConfig promptConfig)
        {
            PromptResult rvalue = null;

            do
            {
                PromptResult answer = await Dialogs.PromptAsync(new PromptConfig
                {
                    Message = promptConfig.Message,
                    Title = promptConfig.Title,
                    OkText = promptConfig.OkText,
                    CancelText = promptConfig.CancelText,
                    Placeholder = promptConfig.Placeholder,
                    Text = promptConfig.Text
                });

                if (!answer.Ok)
                {
                    return answer;
                }

                var message = ValidateDocumentName(answer.Text);

                if (message != null)
                {
                    await Dialogs.AlertAsync(new AlertConfig
                    {
                        Title = Resources["AddressDocumentsPageErrorInvalidName"],
                        Message = string.Format(Resources["AddressDocumentsPageErrorInvalidNewDocumentName"], answer.Text, message),
                        OkText = Resources["AddressDocumentsPageErrorInvalidNameOK"]
                    });
                }
                else
                {
                    rvalue = answer;
                }
            }
            while (rvalue == null);

            return rvalue;
        }

        /// <summary>
        /// Offers to open the store listing, using App Store wording on iOS and Google Play wording
        /// otherwise. It returns true when the user chose the store, which the creation methods
        /// treat as the signal to stop.
        /// </summary>
        private async Task<bool> AskToInstallAppAsync(StoreApp app)
        {
            bool needOpen = await Dialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = DeviceInfoAdapter.OSInfo.Type == Models.Device.OSType.iOS
                                    ? Resources["AddressesDocumentsPageDialogOpenAppStoreTitle"]
                                    : Resources["AddressesDocumentsPageDialogOpenGooglePlayStoreTitle"],
                Message = string.Format(Resources["AddressesDocumentsPageDialogOpenStoreMessage"], app.DisplayedName()),
                OkText = DeviceInfoAdapter.OSInfo.Type == Models.Device.OSType.iOS
                                    ? Resources["AddressesDocumentsPageDialogOpenAppStoreButton"]
                                    : Resources["AddressesDocumentsPageDialogOpenGooglePlayStoreButton"],
                CancelText = Resources["AddressesDocumentsPageDialogOpenStoreCancelButton"],
            });

            if (needOpen)
            {
                await _appStoreAdapter.OpenStoreListingAsync(app);
            }

            return needOpen;
        }
    }
}
