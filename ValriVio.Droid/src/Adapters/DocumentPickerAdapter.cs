using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Documents;
using ValriVio.Droid.Models;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    /// <summary>
    /// Lets the user pick files and images through the system picker, and take a photo through the
    /// media picker. A pick starts the picker activity with its own request code; FormsActivity
    /// hands every activity result to TryProcessActivityResult, which completes the pick. Each
    /// call completes with null (or no documents) when the user cancels.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocumentPickerAdapter : IDocumentPickerAdapter
    {
        private const int PickDocumentRequestCode = 0x5D01;
        private const int PickImageRequestCode = 0x5D02;
        private const int PickDocumentsRequestCode = 0x5D03;

        private readonly IMediaPicker _mediaPicker;

        /// <summary>
        /// One pending pick per request code; a new pick of the same kind cancels the earlier one
        /// with no result.
        /// </summary>
        private readonly Dictionary<int, TaskCompletionSource<IList<ILocalDocumentModel>>> _pendingPicks =
            new Dictionary<int, TaskCompletionSource<IList<ILocalDocumentModel>>>();

        private Activity Activity => Platform.CurrentActivity;

        public DocumentPickerAdapter(IMediaPicker mediaPicker)
        {
            _mediaPicker = mediaPicker;
        }

        public async Task<ILocalDocumentModel> PickDocumentAsync()
        {
            var picked = await PickAsync(PickDocumentRequestCode, "*/*", allowMultiple: false);
            return picked.Count > 0 ? picked[0] : null;
        }

        public async Task<ILocalDocumentModel> PickImageAsync()
        {
            var picked = await PickAsync(PickImageRequestCode, "image/*", allowMultiple: false);
            return picked.Count > 0 ? picked[0] : null;
        }

        public Task<IList<ILocalDocumentModel>> PickDocumentsAsync()
        {
            return PickAsync(PickDocumentsRequestCode, "image/*", allowMultiple: true);
        }

        /// <summary>
        /// The photo is read from the file the camera wrote, by its path.
        /// </summary>
        public async Task<ILocalDocumentModel> TakePhotoAsync()
        {
            var photo = await _mediaPicker.CapturePhotoAsync();
            return photo == null ? null : new FileDocumentModel(photo.FullPath, photo.FileName);
        }

        /// <summary>
        /// True when the result answers one of this adapter's picks; it is then consumed here.
        /// </summary>
        public bool TryProcessActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (!_pendingPicks.TryGetValue(requestCode, out var pick))
            {
                return false;
            }

            _pendingPicks.Remove(requestCode);

            var documents = new List<ILocalDocumentModel>();
            if (resultCode == Result.Ok && data != null)
            {
                // Several items come back in the clip data; a single item may come as the data
                // URI only.
                if (data.ClipData != null)
                {
                    for (var i = 0; i < data.ClipData.ItemCount; i++)
                    {
                        documents.Add(new UriDocumentModel(Activity, data.ClipData.GetItemAt(i).Uri));
                    }
                }
                else if (data.Data != null)
                {
                    documents.Add(new UriDocumentModel(Activity, data.Data));
                }
            }

            pick.TrySetResult(documents);
            return true;
        }

        private Task<IList<ILocalDocumentModel>> PickAsync(int requestCode, string mimeType, bool allowMultiple)
        {
            if (_pendingPicks.TryGetValue(requestCode, out var earlierPick))
            {
                earlierPick.TrySetResult(new List<ILocalDocumentModel>());
            }

            var pick = new TaskCompletionSource<IList<ILocalDocumentModel>>();
            _pendingPicks[requestCode] = pick;

            var intent = new Intent(Intent.ActionOpenDocument);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType(mimeType);
            intent.PutExtra(Intent.ExtraAllowMultiple, allowMultiple);

            Activity.StartActivityForResult(intent, requestCode);

            return pick.Task;
        }
    }
}
