/*
 * Opens content outside the app through Android intents: web links in a custom tab, phone numbers
 * in the dialer, email compose screens, local files, provider-backed address documents, map
 * searches and copies placed in the public Downloads folder. Local files are exposed to other apps
 * as FileProvider content URIs under the package's ".fileprovider" authority, and read or write
 * grants are attached to the intent. Before starting an activity, most methods check that some app
 * can resolve the intent; if none can, they log an error and return false or simply complete.
 * Downloads work in two steps: copy the file to system storage, then open the resulting URI
 * through a chooser.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Provider;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.Content;
using Microsoft.Extensions.Logging;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.Documents;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Droid.Adapters;
using ValriVio.Droid.Helpers;
using Xamarin.Essentials;
using Stream = System.IO.Stream;
using Uri = Android.Net.Uri;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    [Preserve(AllMembers = true)]
    public class SharingAdapter : ISharingAdapter
    {
        /// <summary>
        /// MIME type used to narrow the send intent to email clients.
        /// </summary>
        private const string IntentEmailType = "vnd.android.cursor.dir/email";

        private readonly IDocumentsProviderParser _providerParser;
        private readonly IUniformTypeAdapter _uniformTypeAdapter;
        private readonly ILogger<SharingAdapter> _logger;

        private Android.Content.Context AppContext => Platform.AppContext;

        private Activity Activity => Platform.CurrentActivity;

        /// <summary>
        /// Must match the authority of a FileProvider registered for this package, or GetUriForFile
        /// fails.
        /// </summary>
        private string FileProviderAuthority => AppContext.PackageName + ".fileprovider";

        public SharingAdapter(IDocumentsProviderParser providerParser, IUniformTypeAdapter uniformTypeAdapter,
            ILogger<SharingAdapter> logger)
        {
            _providerParser = providerParser;
            _uniformTypeAdapter = uniformTypeAdapter;
            _logger = logger;
        }

        public Task OpenUrlAsync(string url)
        {
            // Launches synchronously and does not check for a handler, so the returned task is
            // already complete.
            new CustomTabsIntent.Builder().
                SetToolbarColor(ContextCompat.GetColor(AppContext, Resource.Color.colorPrimary)).
                Build().LaunchUrl(Activity, Uri.Parse(url));
            return Task.CompletedTask;
        }

        public Task OpenPhoneNumberAsync(string phone)
        {
            // ActionDial opens the dialer with the number filled in; no call is placed.
            Intent phoneIntent = new Intent(Intent.ActionDial);
            phoneIntent.SetData(Uri.Parse("tel:" + phone));

            // Without this check StartActivity would throw when no app handles the intent.
            if (phoneIntent.ResolveActivity(Activity.PackageManager) == null)
            {
                _logger.LogError("Cannot share the phone number: no activity to handle the intent");
                return Task.CompletedTask;
            }

            Activity.StartActivity(phoneIntent);
            return Task.CompletedTask;
        }

        public Task<bool> ShareEmail(SharingDataModel model)
        {
            Intent e_mail = new Intent(Intent.ActionSend);
            e_mail.SetType(IntentEmailType);

            // Null fields are left out instead of being sent as empty extras.
            if (model.To != null)
            {
                // ExtraEmail expects an array of addresses, so the single recipient is wrapped in
                // one.
                e_mail.PutExtra(Intent.ExtraEmail, new[] { model.To });
            }

            if (model.Subject != null)
            {
                e_mail.PutExtra(Intent.ExtraSubject, model.Subject);
            }

            if (model.Body != null)
            {
                e_mail.PutExtra(Intent.ExtraText, model.Body);
            }

            if (model.HasAttachment)
            {
                // The attachment path is turned into a content URI, because other apps can't read
                // a raw path inside this app's storage.
                Uri fileUri = FileProvider.GetUriForFile(Android.App.Application.Context,
                    FileProviderAuthority,
                    new Java.IO.File(model.AttachmentFilePath));
                e_mail.PutExtra(Intent.ExtraStream, fileUri);
            }

            if (e_mail.ResolveActivity(Activity.PackageManager) == null)
            {
                _logger.LogError("Cannot share the email: no activity to handle the intent");
                return Task.FromResult(false);
            }

            // The chooser lets the user pick the mail app each time.
            Activity.StartActivity(Intent.CreateChooser(e_mail, AppStrings.SharingAdapterTitleShareEmail));

            return Task.FromResult(true);
        }

        public Task<bool> OpenLocalFileAsync(string filePath)
        {
            Uri fileUri = FileProvider.GetUriForFile(Android.App.Application.Context,
                FileProviderAuthority,
                new Java.IO.File(filePath));
            // No MIME type is set, so the viewer is chosen from the content URI alone.
            Intent viewFileIntent = new Intent(Intent.ActionView, fileUri);
            // Without this grant the chosen viewer cannot read the FileProvider URI.
            viewFileIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

            if (viewFileIntent.ResolveActivity(Activity.PackageManager) == null)
            {
                _logger.LogError("Cannot view the file: no activity to handle the intent");
                return Task.FromResult(false);
            }

            Activity.StartActivity(viewFileIntent);

            return Task.FromResult(true);
        }

        public Task<bool> OpenAddressDocumentAsync(AddressDocumentModel model, string localFilePath)
        {
            // Points the intent at the app's own documents provider rather than at the local copy;
            // the id comes from the model's remote path.
            Uri _GetProviderUri()
            {
                string documentId = _providerParser.CreateDocumentId(model.Path);
                return DocumentsContract.BuildDocumentUri(Android.App.Application.Context.GetString(Resource.String.app_domain_documents_provider),
                    documentId);
            }

            // Takes the text after the last dot as the extension, without the dot:
            // "docs/report.pdf" gives "pdf", and a path with no dot gives an empty extension.
            string _GetMimeType()
            {
                int index = model.Path.LastIndexOf('.');
                var extension = index >= 0 ? model.Path.Substring(index + 1) : string.Empty;
                return _uniformTypeAdapter.GetMimeType(extension);
            }

            try
            {
                // The local copy must exist first, but only its presence is checked; the intent
                // does not carry this path.
                if (!File.Exists(localFilePath))
                {
                    return Task.FromResult(false);
                }

                Intent viewFileIntent = new Intent(Intent.ActionView);
                viewFileIntent.SetDataAndType(_GetProviderUri(), _GetMimeType());
                // Read, write and persistable grants let the viewing app edit the document through
                // the provider and keep that access.
                viewFileIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);
                viewFileIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                viewFileIntent.AddFlags(ActivityFlags.GrantPersistableUriPermission);

                if (viewFileIntent.ResolveActivity(Activity.PackageManager) == null)
                {
                    _logger.LogError("Cannot view the file: no activity to handle the intent");
                    return Task.FromResult(false);
                }

                Activity.StartActivity(viewFileIntent);

                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                // Exceptions become a faulted task instead of being thrown to the caller
                // synchronously.
                return Task.FromException<bool>(e);
            }
        }

        public Task OpenAddressAsync(string freeTextAddress)
        {
            // The 0,0 coordinates are a placeholder, so maps apps search by the query; line breaks
            // become ", " so a multi-line address stays one search, for example "Main St 1\nTown"
            // becomes "Main St 1, Town" before encoding.
            string geoUri = "geo:0,0?q=" + Uri.Encode(freeTextAddress.Replace("\n", ", "));
            var mapIntent = new Intent(Intent.ActionView, Uri.Parse(geoUri));

            if (mapIntent.ResolveActivity(Activity.PackageManager) == null)
            {
                _logger.LogError("Cannot open maps: no activity to handle the intent");
                return Task.FromResult(false);
            }

            Activity.StartActivity(mapIntent);

            return Task.FromResult(true);
        }

        public async Task<bool> CopyFileToDownloadsAndOpenAsync(string filePath, string fileName, string mimeType = null)
        {
            var systemUri = await CopyFileToDownloadsAsync(filePath, fileName, mimeType);

            // The MIME fallback here takes the extension of the source path, since the copy step
            // does not return the type it used.
            return await OpenFileInDownloadsAsync(systemUri, fileName, mimeType ?? _uniformTypeAdapter.GetMimeType(Path.GetExtension(filePath)));
        }

        private async Task<string> CopyFileToDownloadsAsync(string filePath, string fileName, string mimeType = null)
        {
            if (mimeType == null)
            {
                // Path.GetExtension includes the dot, for example ".pdf".
                mimeType = _uniformTypeAdapter.GetMimeType(Path.GetExtension(filePath));
            }

            ContentResolver resolver = AppContext.ContentResolver;
            Uri downloadedUri;

            // From Android 10 (API 29) a Downloads entry is created through MediaStore with name,
            // type and size; older versions build a file in the public Downloads folder and expose
            // it through the FileProvider.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Q)
            {
                ContentValues values = new ContentValues();
                values.Put(MediaStore.IMediaColumns.DisplayName, fileName);
                values.Put(MediaStore.IMediaColumns.MimeType, mimeType);
                values.Put(MediaStore.MediaColumns.Size, new FileInfo(filePath).Length);
                downloadedUri = resolver.Insert(MediaStore.Downloads.ExternalContentUri, values);
            }
            else
            {
                var file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), fileName);
                downloadedUri = FileProvider.GetUriForFile(AppContext, FileProviderAuthority, file);
            }

            // Insert can return null when the entry can't be created, and nothing can be written
            // then.
            if (downloadedUri == null)
            {
                throw new System.IO.IOException("Cannot open system storage URI");
            }

            // The URI is opened for writing through the content resolver, so the same copy code
            // works for both MediaStore and FileProvider URIs.
            using (Stream outputStream = resolver.OpenOutputStream(downloadedUri))
            using (Stream bufferedInputStream = File.OpenRead(filePath))
            {
                await bufferedInputStream.CopyToAsync(outputStream);
            }

            // The URI is returned as a string and parsed again by OpenFileInDownloadsAsync.
            return downloadedUri.ToString();
        }

        private Task<bool> OpenFileInDownloadsAsync(string systemUri, string fileName, string mimeType = null)
        {
            if (mimeType == null)
            {
                mimeType = _uniformTypeAdapter.GetMimeType(Path.GetExtension(fileName));
            }

            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Uri.Parse(systemUri), mimeType);

            // On API 21 and below write access is granted along with read; newer versions grant
            // read only.
            if ((int)Build.VERSION.SdkInt <= (int)BuildVersionCodes.Lollipop)
            {
                intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            }
            else
            {
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            }

            try
            {
                // No resolve check is made here; if no app can handle the intent, StartActivity's
                // exception becomes a faulted task.
                Activity.StartActivity(Intent.CreateChooser(intent, fileName));
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                return Task.FromException<bool>(e);
            }
        }
    }
}
