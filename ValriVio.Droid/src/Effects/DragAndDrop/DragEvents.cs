/*
 * Declares a delegate type for handlers that take a single Android DragEvent, kept whole through
 * linking.
 */
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace ValriVio.Droid.Effects.DragAndDrop
{
    [Preserve(AllMembers = true)]
    public delegate void DragEventDropHandler(DragEvent dragEvent);
}
