/*
 * A view that holds a bindable FilePath, null by default, and turns a Reload call into a
 * ReloadRequested event. With no subscribers, Reload does nothing.
 */
using MvvmCross;
using System;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
	[MvvmCross.Preserve(AllMembers = true)]
	public class FileView : View
	{
		public static readonly BindableProperty FilePathProperty = BindableProperty.Create(
			propertyName: nameof(FilePath),
			returnType: typeof(string),
			declaringType: typeof(FileView),
			defaultValue: null);

		public string FilePath
		{
			get { return (string)GetValue(FilePathProperty); }
			set { SetValue(FilePathProperty, value); }
		}

		public event EventHandler<EventArgs> ReloadRequested;

		public void Reload()
		{
			ReloadRequested?.Invoke(this, EventArgs.Empty);
		}
	}
}
