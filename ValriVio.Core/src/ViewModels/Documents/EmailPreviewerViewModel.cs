using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Services.Documents;

namespace ValriVio.Core.ViewModels.Documents
{
	/// <summary>
	/// Read-only preview of a downloaded .msg or .eml file: headers, body and attachments.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class EmailPreviewerViewModel
		: ViewModelBase<EmailPreviewerViewModel.Data>
	{
		#region Adapters
		private readonly ISharingAdapter _sharingAdapter = null!;  // Should be initalized in dependency injection
		private readonly IEmailParserService _emailParserService = null!;  // Should be initalized in dependency injection
		#endregion Adapters

		#region Variables
		private string? _title;
		private string? _filePath;
		private EmailMessageModel? _model;
		private ICommand? _shareCommand = null;
		private ICommand? _attachmentSelectedCommand = null;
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

		/// <summary>
		/// Null until the file has been parsed, and stays null when parsing fails.
		/// </summary>
		public EmailMessageModel? Model
		{
			get => _model;
			private set => SetProperty(ref _model, value);
		}
		#endregion Properties - Fields

		#region Properties - Commands
		public ICommand ShareCommand =>
			_shareCommand ??= new ExtendedMvxAsyncCommand(ShareFileAsync);

		/// <summary>
		/// Takes the tapped EmailMessageModel.AttachmentModel.
		/// </summary>
		public ICommand AttachmentSelectedCommand =>
			_attachmentSelectedCommand ??= new ExtendedMvxAsyncCommand<EmailMessageModel.AttachmentModel>(OpenAttachmentAsync);

		/// <summary>
		/// The name the page XAML binds; the same command as AttachmentSelectedCommand.
		/// </summary>
		public ICommand OpenAttachmentCommand => AttachmentSelectedCommand;
		#endregion Properties - Commands

		public EmailPreviewerViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,

			ISharingAdapter sharingAdapter,
			IEmailParserService emailParserService,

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
			_emailParserService = emailParserService;
		}

		public override void Prepare(Data parameter)
		{
			if (parameter is null)
				throw new ArgumentNullException(nameof(parameter));

			Title = parameter.Name;
			FilePath = parameter.Path;
		}

		/// <summary>
		/// Parses the file; a parse failure is shown as an error and the page stays empty.
		/// </summary>
		public override async Task Initialize()
		{
			await base.Initialize();

			IsBusy = true;
			try
			{
				var response = await _emailParserService.ParseAsync(FilePath!);
				if (response.HasData)
				{
					Model = response.Data;
				}
				else if (response.HasError)
				{
					ShowError(response.Error);
				}
			}
			catch (Exception e)
			{
				Log.LogError(e, "Cannot parse email file");
				ShowError(e.Message);
			}
			finally
			{
				IsBusy = false;
			}
		}

		private async Task ShareFileAsync()
		{
			await _sharingAdapter.OpenLocalFileAsync(FilePath!);
		}

		/// <summary>
		/// The attachment was extracted into the e-mail cache while parsing, so it opens from there
		/// in another app.
		/// </summary>
		private async Task OpenAttachmentAsync(EmailMessageModel.AttachmentModel attachment)
		{
			if (attachment is null)
				return;

			await _sharingAdapter.OpenLocalFileAsync(attachment.CachePath);
		}

		#region Domain classes

		/// <summary>
		/// Both values are required; a null name or path throws at construction.
		/// </summary>
		public class Data
		{
			public string Name { get; }
			public string Path { get; }

			public Data(string name, string path)
			{
				Name = name ?? throw new ArgumentNullException(nameof(name));
				Path = path ?? throw new ArgumentNullException(nameof(path));
			}
		}

		#endregion Domain classes
	}
}
