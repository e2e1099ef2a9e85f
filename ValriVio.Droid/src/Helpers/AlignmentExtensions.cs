/*
 * Maps Xamarin.Forms text alignment values onto Android's view text alignment and gravity flags,
 * with one extension method per target. Each method is a pure switch with a default branch, so
 * unknown values never throw.
 */
using Android.Views;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
	[Preserve(AllMembers = true)]
	public static class AlignmentExtensions
	{
		internal static TextAlignment ToTextAlignment(this Xamarin.Forms.TextAlignment alignment)
		{
			switch (alignment)
			{
				// ViewStart and ViewEnd follow the view's layout direction, so Start lands on the
				// right in right-to-left layouts.
				case Xamarin.Forms.TextAlignment.Start:
					return TextAlignment.ViewStart;
				case Xamarin.Forms.TextAlignment.Center:
					return TextAlignment.Center;
				case Xamarin.Forms.TextAlignment.End:
					return TextAlignment.ViewEnd;
				default:
					return TextAlignment.ViewStart;
			}
		}
		
		internal static GravityFlags ToHorizontalGravityFlags(this Xamarin.Forms.TextAlignment alignment)
		{
			switch (alignment)
			{
				case Xamarin.Forms.TextAlignment.Start:
					return GravityFlags.Start;
				case Xamarin.Forms.TextAlignment.Center:
					return GravityFlags.CenterHorizontal;
				case Xamarin.Forms.TextAlignment.End:
					return GravityFlags.End;
				default:
					return GravityFlags.Start;
			}
		}

		/// <summary>
		/// Only Start and End get their own branch; Center and anything else fall through to
		/// CenterVertical.
		/// </summary>
		internal static GravityFlags ToVerticalGravityFlags(this Xamarin.Forms.TextAlignment alignment)
		{
			switch (alignment)
			{
				case Xamarin.Forms.TextAlignment.Start:
					return GravityFlags.Top;
				case Xamarin.Forms.TextAlignment.End:
					return GravityFlags.Bottom;
				default:
					return GravityFlags.CenterVertical;
			}
		}
	}
}
