using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Base;

namespace ValriVio.Core.ViewModels.Drawing
{
	/// <summary>
	/// Image annotation screen. Takes the local path of a downloaded image and returns true when
	/// the annotated picture was saved over that file, false when the screen was closed without
	/// saving.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class DrawingViewModel
		: ViewModelBase<string, ValueWrapper<bool>>
	{
		/// <summary>
		/// JPEG quality handed to the drawing view, from 0 to 1.
		/// </summary>
		private const float JpegQuality = 0.9f;

		#region Adapters
		private readonly ILocalFileStorageAdapter _fileStorageAdapter = null!;  // Should be initalized in dependency injection
		#endregion Adapters

		#region Variables
		private string? _imageFilePath;
		private ICommand? _saveCommand = null;
		private ICommand? _closeCommand = null;
		#endregion Variables

		#region Properties - Fields
		public string? ImageFilePath
		{
			get => _imageFilePath;
			private set => SetProperty(ref _imageFilePath, value);
		}

		/// <summary>
		/// Set by the page: writes the shown picture with its drawing as JPEG into the stream, at
		/// the given quality.
		/// </summary>
		public Func<Stream, float, Task>? ImageSaveInvoker { get; set; }
		#endregion Properties - Fields

		#region Properties - Commands
		public ICommand SaveCommand =>
			_saveCommand ??= new ExtendedMvxAsyncCommand(SaveAsync);

		public ICommand CloseCommand =>
			_closeCommand ??= new ExtendedMvxAsyncCommand(
				async () => await CloseAsync(new ValueWrapper<bool>(false))
			);
		#endregion Properties - Commands

		public DrawingViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,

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
			_fileStorageAdapter = fileStorageAdapter;
		}

		public override void Prepare(string parameter)
		{
			ImageFilePath = parameter ?? throw new ArgumentNullException(nameof(parameter));
		}

		/// <summary>
		/// The picture is rendered into memory first and then replaces the file, so a failed render
		/// leaves the original image untouched. On success the screen closes with true; on failure
		/// the error is shown and the user can keep drawing.
		/// </summary>
		private async Task SaveAsync()
		{
			// Ignores a second tap while a save is running, and a page that has not yet handed
			// over its renderer.
			if (IsBusy || ImageSaveInvoker is null)
			{
				return;
			}

			string? error = null;
			IsBusy = true;
			Dialogs.ShowLoading(Resources["AddressesPageDialogSavingImage"]);
			try
			{
				using (var stream = new MemoryStream())
				{
					await ImageSaveInvoker(stream, JpegQuality);
					await Task.Run(() => _fileStorageAdapter.ReplaceFileAsync(ImageFilePath!, stream));
				}
			}
			catch (Exception e)
			{
				Log.LogError(e, "Cannot save edited image");
				error = e.Message;
			}
			finally
			{
				Dialogs.HideLoading();
			}

			if (error is null)
			{
				await CloseAsync(new ValueWrapper<bool>(true));
			}
			else
			{
				IsBusy = false;
				ShowError(error);
			}
		}
	}
}
