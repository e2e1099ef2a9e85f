/*
 * Receives Android drag events for a view and turns them into visual feedback and a drop callback.
 * On drag start and exit the view's background gets a translucent blue filter, on entering a green
 * one, and on the end of the drag the filter is cleared; each change is followed by Invalidate so
 * the view redraws. A drop is passed to the DragEventDropHandler given at construction. Returning
 * true from the start event tells Android the view wants the rest of the events for that drag,
 * including the drop.
 */
using System;
using Android.Graphics;
using AndroidX.AppCompat.Graphics.Drawable;
using AndroidDragEvent = Android.Views.DragEvent;
using AndroidView = Android.Views.View;
using Preserve = MvvmCross.PreserveAttribute;
using Java.Lang;
using ValriVio.Droid.Helpers;
using Android.Runtime;

namespace ValriVio.Droid.Effects.DragAndDrop
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class XamarinOnDragListener : Java.Lang.Object, AndroidView.IOnDragListener
    {
        private readonly DragEventDropHandler _dropHandler;

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java object; the drop handler is
        /// left unset in that case.
        /// </summary>
        public XamarinOnDragListener(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public XamarinOnDragListener(DragEventDropHandler dropHandler)
        {
            // A null handler is rejected here, so HandleDragDrop can invoke it without a check.
            _dropHandler = dropHandler ?? throw new ArgumentNullException(nameof(dropHandler));
        }

        public bool OnDrag(AndroidView? v, AndroidDragEvent dragEvent)
        {
            switch (dragEvent.Action)
            {
                case Android.Views.DragAction.Started:
                    return HandleDragStarted(v, dragEvent);

                case Android.Views.DragAction.Entered:
                    return HandleDragEntered(v, dragEvent);

                case Android.Views.DragAction.Location:
                    return HandleDragLocation(v, dragEvent);

                case Android.Views.DragAction.Exited:
                    return HandleDragExited(v, dragEvent);

                case Android.Views.DragAction.Drop:
                    return HandleDragDrop(v, dragEvent);

                case Android.Views.DragAction.Ended:
                    return HandleDragEnded(v, dragEvent);

                // Other actions return false, meaning the event is not consumed.
                default:
                    return false;
            }
        }

        /// <summary>
        /// The view and its Background are used without a null check;
        /// PlatformMultitaskingDropEffect gives the view a background before it installs this
        /// listener.
        /// </summary>
        private bool HandleDragStarted(AndroidView? v, AndroidDragEvent dragEvent)
        {
            // Color arguments are red, green, blue and alpha, so this is pure blue at alpha 32 out
            // of 255.
            v.Background.SetMultiplyColorFilter(new Color(0, 0, 255, 32));            
            v.Invalidate();
            return true;
        }

        private bool HandleDragEntered(AndroidView? v, AndroidDragEvent dragEvent)
        {
            v.Background.SetMultiplyColorFilter(new Color(0, 255, 0, 32));            
            v.Invalidate();
            return true;
        }

        private bool HandleDragLocation(AndroidView? v, AndroidDragEvent dragEvent)
        {
            // Location updates need no feedback, but returning true keeps the view as a drop
            // target.
            return true;
        }

        private bool HandleDragExited(AndroidView? v, AndroidDragEvent dragEvent)
        {
            // Returns to the same blue as at the start, marking the view as a valid target that
            // the pointer has left.
            v.Background.SetMultiplyColorFilter(new Color(0, 0, 255, 32));     
            v.Invalidate();
            return true;
        }

        private bool HandleDragDrop(AndroidView? v, AndroidDragEvent dragEvent)
        {
            // The handler runs synchronously on the drop event, so the copying it does finishes
            // before this method returns.
            _dropHandler.Invoke(dragEvent);
            return true;
        }

        private bool HandleDragEnded(AndroidView? v, AndroidDragEvent dragEvent)
        {
            // Ended arrives whether or not the drop happened here, so the tint is always removed.
            v.Background.ClearColorFilter();
            v.Invalidate();
            return true;
        }
    }
}
