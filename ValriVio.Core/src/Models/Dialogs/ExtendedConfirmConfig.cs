using System;
using Acr.UserDialogs;
using MvvmCross;

namespace ValriVio.Core.Models.Dialogs
{
    /// <summary>
	/// A confirm dialog configuration that additionally offers a neutral
	/// button, similar to android.app.AlertDialog.Builder, together with an
	/// action that receives the chosen result.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class ExtendedConfirmConfig : ConfirmConfig
	{
		/// <summary>
		/// Text for the third button, shown alongside the confirm and cancel buttons.
		/// </summary>
		public string NeutralButtonText { get; set; }
		/// <summary>
		/// Called with the chosen result as a string.
		/// </summary>
		public Action<string> OnExtendedAction { get; set; }
	}
}
