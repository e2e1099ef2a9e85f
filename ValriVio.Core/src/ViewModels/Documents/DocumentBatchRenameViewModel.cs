using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Models.Validations.Base;
using ValriVio.Core.ViewModels.Addresses.Documents;

namespace ValriVio.Core.ViewModels.Documents
{
	/// <summary>
	/// Popup that names several picked images before they are uploaded. Returns the kept items
	/// with their new names, or null when cancelled. Each name is entered without its extension;
	/// the extension of the picked file is added when uploading.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class DocumentBatchRenameViewModel
		: ViewModelBase<IEnumerable<ILocalDocumentModel>, ObservableCollection<DocumentBatchRenameViewModel.ItemViewModel>>
	{
		/// <summary>
		/// The path limit the documents browser starts from. The target folder is not known here,
		/// so only the extension is taken off it.
		/// </summary>
		private const int MaxPathLength = 266;

		#region Variables
		private ICommand? _uploadDocumentsCommand = null;
		private ICommand? _cancelCommand = null;
		private ICommand? _removeDocumentCommand = null;
		#endregion Variables

		#region Properties - Fields
		public ObservableCollection<ItemViewModel> DocumentModels { get; }
		#endregion Properties - Fields

		#region Properties - Commands
		public ICommand UploadDocumentsCommand =>
			_uploadDocumentsCommand ??= new ExtendedMvxAsyncCommand(UploadDocumentsAsync);

		public ICommand CancelCommand =>
			_cancelCommand ??= new ExtendedMvxAsyncCommand(CancelAsync);

		public ICommand RemoveDocumentCommand =>
			_removeDocumentCommand ??= new ExtendedMvxCommand<ItemViewModel>(RemoveDocument);
		#endregion Properties - Commands

		public DocumentBatchRenameViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,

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
			DocumentModels = new ObservableCollection<ItemViewModel>();
		}

		public override void Prepare(IEnumerable<ILocalDocumentModel> parameter)
		{
			if (parameter is null)
				throw new ArgumentNullException(nameof(parameter));

			foreach (var document in parameter)
			{
				var item = new ItemViewModel(document);
				item.FileName.PropertyChanged += Handle_FileNamePropertyChanged;
				DocumentModels.Add(item);
			}

			// Two picked files with the same name are flagged from the start.
			ValidateFileNames();
		}

		/// <summary>
		/// Opens each picture for its thumbnail. A picture that cannot be opened keeps the file
		/// icon.
		/// </summary>
		public override async Task Initialize()
		{
			await base.Initialize();

			foreach (var item in DocumentModels.ToList())
			{
				try
				{
					item.ImageStream = await item.DocumentModel.OpenAsync();
				}
				catch (Exception e)
				{
					Log.LogWarning(e, "Cannot open picked document {0}", item.DocumentModel.Name);
				}
			}
		}

		/// <summary>
		/// Every name is checked again on each change, because a change to one name can make
		/// another one unique or not.
		/// </summary>
		private void Handle_FileNamePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ValidatableObject<string>.Value))
			{
				ValidateFileNames();
			}
		}

		/// <summary>
		/// Applies the rules the documents browser uses for a new name. Uniqueness is checked
		/// among the names in this list.
		/// </summary>
		private bool ValidateFileNames()
		{
			var names = DocumentModels.Select(next => next.FileName.Value).ToList();
			var isValid = true;

			foreach (var item in DocumentModels)
			{
				var validations = item.FileName.Validations;
				validations.Clear();
				validations.Add(new DocumentNameNotEmptyRule(Resources));
				validations.Add(new DocumentUniqueFileNameRule(names, Resources));
				validations.Add(new NtfsReservedCharactersFileNameRule(Resources));
				validations.Add(new NtfsReservedNamesFileNameRule(Resources));
				validations.Add(new DocumentFileNameLengthRule(MaxPathLength - (item.FileExtension?.Length ?? 0), Resources));

				// Every item is validated, not only up to the first failure, so each entry shows
				// its own state.
				isValid &= item.FileName.Validate();
			}

			return isValid;
		}

		/// <summary>
		/// With an invalid name the popup stays open and the first problem is explained, in the
		/// same words as the browser's rename prompt.
		/// </summary>
		private async Task UploadDocumentsAsync()
		{
			if (!ValidateFileNames())
			{
				var invalid = DocumentModels.First(next => !next.FileName.IsValid);

				await Dialogs.AlertAsync(new AlertConfig
				{
					Title = Resources["AddressDocumentsPageErrorInvalidName"],
					Message = string.Format(Resources["AddressDocumentsPageErrorInvalidDocumentName"], invalid.FileName.Value, invalid.FileName.Errors.FirstOrDefault()),
					OkText = Resources["AddressDocumentsPageErrorInvalidNameOK"]
				});
				return;
			}

			await CloseAsync(DocumentModels);
			DisposeImageStreams();
		}

		/// <summary>
		/// Closing without a result hands null back, which the browser reads as cancelled.
		/// </summary>
		private async Task CancelAsync()
		{
			await CloseAsync();
			DisposeImageStreams();
		}

		private void RemoveDocument(ItemViewModel item)
		{
			if (item is null || !DocumentModels.Remove(item))
				return;

			item.FileName.PropertyChanged -= Handle_FileNamePropertyChanged;
			item.ImageStream?.Dispose();

			ValidateFileNames();
		}

		/// <summary>
		/// Only the thumbnails are released; the upload opens each document again.
		/// </summary>
		private void DisposeImageStreams()
		{
			foreach (var item in DocumentModels)
			{
				item.ImageStream?.Dispose();
			}
		}

		#region Domain classes

		/// <summary>
		/// One picked document with the name it will be uploaded under.
		/// </summary>
		[Preserve(AllMembers = true)]
		public class ItemViewModel : MvxNotifyPropertyChanged
		{
			private Stream? _imageStream;

			public ILocalDocumentModel DocumentModel { get; }

			/// <summary>
			/// Starts as the picked file's name without its extension.
			/// </summary>
			public ValidatableObject<string> FileName { get; }

			/// <summary>
			/// Lower case with the dot, for example ".jpg".
			/// </summary>
			public string FileExtension { get; }

			/// <summary>
			/// Null until the picture has been opened for the thumbnail.
			/// </summary>
			public Stream? ImageStream
			{
				get => _imageStream;
				internal set => SetProperty(ref _imageStream, value);
			}

			public ItemViewModel(ILocalDocumentModel documentModel)
			{
				DocumentModel = documentModel ?? throw new ArgumentNullException(nameof(documentModel));
				FileName = new ValidatableObject<string>
				{
					Value = Path.GetFileNameWithoutExtension(documentModel.Name)
				};
				FileExtension = Path.GetExtension(documentModel.Name)?.ToLower();
			}
		}

		#endregion Domain classes
	}
}
