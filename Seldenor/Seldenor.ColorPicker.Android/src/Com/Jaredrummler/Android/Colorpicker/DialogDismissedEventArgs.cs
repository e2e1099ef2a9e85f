/*
 * Carries a dialog-dismissed callback's single int value to event handlers.
 */
using System;

namespace Com.Jaredrummler.Android.Colorpicker
{
	public class DialogDismissedEventArgs : EventArgs
	{
		int p0;
		
		public DialogDismissedEventArgs (int p0)
		{

			this.p0 = p0;
		}
	}
}
