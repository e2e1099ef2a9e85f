/*
 * Reloads the preview on app resume when the file was written after the time OnSleep recorded; the
 * two lifecycle calls share LastModificationTime.
 */
using System;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MvvmCross.Forms.Views;
using MvvmCross.Forms.Presenters.Attributes;

using ValriVio.Core.ViewModels.Documents;

using ValriVio.UI.Views;

namespace ValriVio.UI.Pages.Documents {

	[XamlCompilation( XamlCompilationOptions.Compile )]
	[MvxMasterDetailPagePresentation( Position = MvvmCross.Forms.Presenters.Attributes.MasterDetailPosition.Detail, WrapInNavigationPage = true )]
	public partial class FilePreviewerPage : MvxContentPage<FilePreviewerViewModel>, IAppLifecycleObserver {

		/// <summary>
		/// UTC last write time; until OnSleep sets it, it holds DateTime.MinValue, so a resume
		/// reloads any existing file.
		/// </summary>
		DateTime LastModificationTime { get; set; }

		public FilePreviewerPage()
		{
			InitializeComponent();
		}

		public void OnStart()
		{
		}

		public void OnResume()
		{
			// With no view model the path is null, and File.Exists returns false for null, so
			// nothing runs.
			if ( File.Exists( ViewModel ?.FilePath ) ) {
				DateTime lastModificationTime = new FileInfo( ViewModel.FilePath ).LastWriteTimeUtc;

				// Only a strictly later time triggers a reload.
				if ( lastModificationTime > LastModificationTime ) {
					LastModificationTime = lastModificationTime;
					fileView.Reload();
				}
			}
		}

		public void OnSleep()
		{
			if ( File.Exists( ViewModel ?.FilePath ) ) {
				LastModificationTime = new FileInfo( ViewModel.FilePath ).LastWriteTimeUtc;
			}
		}
	}
}
