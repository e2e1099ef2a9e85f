/*
 * Shows a local PDF and lets the user share it, save an edited version over it, or dismiss it.
 * Prepare stores the title and file path. OpenPdf and ClosePdf manage the single FileStream the
 * view reads from. Saving takes the edited stream from the view and writes it over the file off
 * the calling thread. On success the view model closes with true. On failure it shows an alert and
 * reopens the file. Dismissing closes with false, so the caller's result says whether the file was
 * replaced.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Base;

namespace ValriVio.Core.ViewModels.Documents
{
	[Preserve(AllMembers = true)]
	public class SyncfusionPdfViewModel
		: ViewModelBase<SyncfusionPdfViewModel.Data, ValueWrapper<bool>>
	{
		#region Adapters
		private readonly ISharingAdapter _sharingAdapter = null!;  // Should be initalized in dependency injection
		private readonly ILocalFileStorageAdapter _fileStorageAdapter = null!;  // Should be initalized in dependency injection
		#endregion Adapters

		#region Variables
		private string? _title;
		public string? _filePath;
		private Stream? _fileStream;
		private ICommand? _shareCommand = null;
		private ICommand? _saveCommand = null;
		private ICommand? _dismissCommand = null;
		#endregion Variables

		#region Properties - Fields
		public string? Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public string? FilePath
		{
			get => _filePath;
			private set => SetProperty(ref _filePath, value);
		}

		public Stream? FileStream
		{
			get => _fileStream;
			private set => SetProperty(ref _fileStream, value);
		}
		#endregion Properties - Fields

		#region Properties - Commands
		/// <summary>
		/// Each command is created on the first read and cached in its field, so the view always
		/// binds the same instance.
		/// </summary>
		public ICommand ShareCommand =>
			_shareCommand ??= new ExtendedMvxAsyncCommand(ShareFileAsync);

		public ICommand SaveCommand =>
			_saveCommand ??= new MvxAsyncCommand<Stream>(async stream => await OnSaveRequestedAsync(stream));

		public ICommand DismissCommand =>
			_dismissCommand ??= new ExtendedMvxAsyncCommand(
				async () => await CloseAsync(new ValueWrapper<bool>(false))
			);
		#endregion Properties - Commands

		public SyncfusionPdfViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,

			ISharingAdapter sharingAdapter,
			ILocalFileStorageAdapter fileStorageAdapter,

			IMvxNavigationService navigationService,
			ILoggerFactory loggerFactory
		)
			: base(
				localeAdapter,
				deviceInfoAdapter,
				dialogs,

				navigationService,
				loggerFactory
			)
		{
			_sharingAdapter = sharingAdapter;
			_fileStorageAdapter = fileStorageAdapter;
		}

		public override void Prepare(Data parameter)
		{
			if (parameter is null)
				throw new ArgumentNullException(nameof(parameter));

			Title = parameter.Title;
			// FilePath must be set before OpenPdf or ShareFileAsync, which both dereference it
			// with the null-forgiving operator.
			FilePath = parameter.Path;
		}

		/// <summary>
		/// It closes any open stream first, so at most one handle is held. File.Open with only
		/// FileMode.Open opens read/write with no sharing and throws if the file is missing.
		/// </summary>
		public void OpenPdf()
		{
			ClosePdf();
			FileStream = File.Open(FilePath!, FileMode.Open);
		}

		public void ClosePdf()
		{
			// If no stream is open, the Close call is skipped; setting the property to null still
			// notifies the view.
			FileStream?.Close();
			FileStream = null;
		}

		private async Task ShareFileAsync()
		{
			await _sharingAdapter.OpenLocalFileAsync(FilePath!);
		}

		private async Task OnSaveRequestedAsync(Stream inputStream)
		{
			// This stays null on success, and the finally block uses it to choose between closing
			// and reporting the error.
			string? error = null;
			try
			{
				// IsBusy is reset only on the error path; on success it stays true while the view
				// model closes.
				IsBusy = true;
				Dialogs.ShowLoading(Resources!["FilePreviewerPageDialogSavingPdf"]);

				// Do this async because _fileStorageAdapter does synchronous IO and Syncfusion has to write to the stream beforehand
				await Task.Run(() => _fileStorageAdapter.ReplaceFileAsync(FilePath!, inputStream));
			}
			catch (Exception e)
			{
				Dialogs.HideLoading();
				Log!.LogError(e, "Cannot save edited PDF");
				// The exception message is kept for the error alert's detail text.
				error = e.Message;
			}
			finally
			{
				// This runs on both paths, so the loading indicator is hidden whether the replace
				// succeeded or threw.
				Dialogs.HideLoading();
				if (error is null)
				{
					// True tells the caller that the file at FilePath was replaced.
					await CloseAsync(new ValueWrapper<bool>(true));
				}
				else
				{
					IsBusy = false;
					Dialogs.Alert(Resources!["FilePreviewerPageDialogSavingPdfError"], string.Format(Resources!["FilePreviewerPageDialogSavingPdfErrorDetails"], error), Resources!["FilePreviewerPageDialogSavingPdfErrorDismiss"]);
					// The file is reopened so the view can show it again after the failed save.
					OpenPdf();
				}
			}
		}

		#region Domain classes

		/// <summary>
		/// Both title and path must be non-null; Prepare copies them into Title and FilePath.
		/// </summary>
		public class Data
		{
			public string Title { get; }
			public string Path { get; }

			public Data(string title, string path)
			{
				Title = title ?? throw new ArgumentNullException(nameof(title));
				Path = path ?? throw new ArgumentNullException(nameof(path));
			}
		}

		#endregion Domain classes
	}
}
