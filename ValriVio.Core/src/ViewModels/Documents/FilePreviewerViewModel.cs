using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using ValriVio.Core.Adapters;

namespace ValriVio.Core.ViewModels.Documents
{
	/// <summary>
	/// In-app preview of a downloaded file that no other screen handles. The page shows the file
	/// itself; this only holds its name and path and shares it.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class FilePreviewerViewModel
		: ViewModelBase<FilePreviewerViewModel.Data>
	{
		#region Adapters
		private readonly ISharingAdapter _sharingAdapter = null!;  // Should be initalized in dependency injection
		#endregion Adapters

		#region Variables
		private string? _title;
		private string? _filePath;
		private ICommand? _shareCommand = null;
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
		#endregion Properties - Fields

		#region Properties - Commands
		public ICommand ShareCommand =>
			_shareCommand ??= new ExtendedMvxAsyncCommand(ShareFileAsync);
		#endregion Properties - Commands

		public FilePreviewerViewModel(
			ILocaleAdapter localeAdapter,
			IDeviceInfoAdapter deviceInfoAdapter,
			IExtendedUserDialogs dialogs,

			ISharingAdapter sharingAdapter,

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
		}

		public override void Prepare(Data parameter)
		{
			if (parameter is null)
				throw new ArgumentNullException(nameof(parameter));

			Title = parameter.Name;
			FilePath = parameter.Path;
		}

		private async Task ShareFileAsync()
		{
			await _sharingAdapter.OpenLocalFileAsync(FilePath!);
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
