/*
 * Carries a color-selected callback's two int values to event handlers.
 */
using System;

namespace Com.Jaredrummler.Android.Colorpicker
{
	public class ColorSelectedEventArgs : EventArgs
	{
		int p0;

		int p1;
		
		public ColorSelectedEventArgs (int p0, int p1)
		{

			this.p0 = p0;

			this.p1 = p1;
		}
	}
}
