/*
 * Lets a Xamarin.Forms element that carries a MultitaskingDropEffect accept content dragged in
 * from other apps, on Android versions where ApiHelper reports drag-and-drop support. On attach it
 * finds that effect on the element, gives the native view a background if it has none, and
 * installs an XamarinOnDragListener that calls back into HandleDragItemDropped. On a drop it
 * requests permission to read the dragged items, copies each item that has a URI into a temporary
 * file in the app's Pictures folder, and passes the resulting document models to the effect
 * through RaiseDrop. RaiseWorking(true) and RaiseWorking(false) bracket the whole drop, even when
 * copying fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;
using Microsoft.Extensions.Logging;
using ValriVio.Core.Models.Documents;
using ValriVio.Droid.Helpers;
using ValriVio.Droid.Models;
using ValriVio.UI.Effects;
using MvvmCross;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidDragEvent = Android.Views.DragEvent;
using Preserve = MvvmCross.PreserveAttribute;

[assembly: Xamarin.Forms.ExportEffect(typeof(ValriVio.Droid.Effects.DragAndDrop.PlatformMultitaskingDropEffect), nameof(ValriVio.UI.Effects.MultitaskingDropEffect))]

namespace ValriVio.Droid.Effects.DragAndDrop
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class PlatformMultitaskingDropEffect : PlatformEffect
    {
        /// <summary>
        /// The logger comes from the MvvmCross container when the effect is constructed, so that
        /// container must already be set up.
        /// </summary>
        private readonly ILogger<PlatformMultitaskingDropEffect> _logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<PlatformMultitaskingDropEffect>();
        private readonly DragEventDropHandler _dropHandler;

        private MultitaskingDropEffect? _effect;

        private Android.App.Activity Activity => Xamarin.Essentials.Platform.CurrentActivity;

        public PlatformMultitaskingDropEffect()
        {
            // One handler is created per effect instance and reused by every listener this effect
            // installs.
            _dropHandler = new DragEventDropHandler(HandleDragItemDropped);
        }

        protected override void OnAttached()
        {
            if (!ApiHelper.HasDragAndDrop)
            {
                return;
            }

            // Only the first MultitaskingDropEffect on the element is used; without one the view
            // gets no listener.
            _effect = Element.Effects.FirstOrDefault(e => e is MultitaskingDropEffect) as MultitaskingDropEffect;

            if (_effect == null)
            {
                return;
            }

            var targetView = GetTargetView();

            // The listener tints the view's Background on drag events, so a view with no
            // background gets a plain color one from the "ColorBackgroundLight" resource, which
            // must hold a Color.
            if (targetView.Background == null)
            {
                var backgroundColor = (Color)Application.Current.Resources["ColorBackgroundLight"];
                targetView.Background = new ColorDrawable(backgroundColor.ToAndroid());
            }

            var dragEventListener = new XamarinOnDragListener(_dropHandler);
            targetView.SetOnDragListener(dragEventListener);
        }

        protected override void OnDetached()
        {
            if (!ApiHelper.HasDragAndDrop)
            {
                return;
            }

            var targetView = GetTargetView();
            targetView.SetOnDragListener(null);
            // Clearing the effect makes any later callbacks skip RaiseWorking and RaiseDrop.
            _effect = null;
        }

        /// <summary>
        /// Prefers the native control and falls back to the container; returns null only when both
        /// are missing.
        /// </summary>
        private Android.Views.View GetTargetView()
        {
            var view = Control;
            var container = Container;

            if (view == null && container != null)
            {
                return container;
            }

            if (view != null)
            {
                return view;
            }

            return null;
        }

        private void HandleDragItemDropped(AndroidDragEvent dragEvent)
        {
            _effect?.RaiseWorking(true);

            Android.Views.DragAndDropPermissions? dragAndDropPermissions = null;

            try
            {
                // Items dragged from other apps are only readable while these permissions are
                // held; they are released in the finally block.
                dragAndDropPermissions = Activity.RequestDragAndDropPermissions(dragEvent);

                var itemCount = dragEvent.ClipData.ItemCount;

                var mediaFiles = new List<ILocalDocumentModel>(capacity: itemCount);

                for (int i = 0; i < itemCount; ++i)
                {
                    var itemUri = dragEvent.ClipData.GetItemAt(i).Uri;

                    // Items without a URI, such as plain text, are skipped, so the list can be
                    // shorter than the item count or empty.
                    if (itemUri != null)
                    {
                        mediaFiles.Add(CreateDocumentModel(itemUri));
                    }
                }

                HandleProcessedFiles(mediaFiles);
            }
            catch (Exception e)
            {
                // Any failure, including a failed copy of one item, drops the whole batch;
                // RaiseDrop is not called.
                _logger.LogError(e, "Cannot save obtained image");
            }
            finally
            {
                dragAndDropPermissions?.Release();
                _effect?.RaiseWorking(false);
            }
        }

        /// <summary>
        /// Copies one dragged item into the app's own storage so it stays readable after the drag
        /// permissions are released.
        /// </summary>
        private ILocalDocumentModel CreateDocumentModel(Android.Net.Uri uri)
        {
            var picturesFolder = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
            var suggestedFileName = uri.GetSuggestedFileName(Activity.ContentResolver);

            // The suggested name is used as the temp-file prefix, which Java requires to be at
            // least three characters; random characters and, with a null suffix, ".tmp" are added
            // to it.
            Java.IO.File outputFile = Java.IO.File.CreateTempFile(suggestedFileName, null, picturesFolder);

            using (var inputStream = Activity.ContentResolver.OpenInputStream(uri))
            using (var fileStream = System.IO.File.OpenWrite(outputFile.AbsolutePath))
            {
                inputStream.CopyTo(fileStream);
            }

            // The model keeps the copied file's path together with the original suggested name for
            // display.
            return new FileDocumentModel(outputFile.AbsolutePath, suggestedFileName);
        }

        private void HandleProcessedFiles(IEnumerable<ILocalDocumentModel> mediaFiles)
        {
            _effect?.RaiseDrop(mediaFiles);
        }
    }
}
